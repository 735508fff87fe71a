/*
 * Stand-in for Windows' avifil32.dll, built as libavifil32.so so that Mono loads it for
 * PritaNix.AviWriter's [DllImport("avifil32.dll")]. It has only the functions AviWriter calls and
 * writes a real RIFF AVI (avih, strh/strf, movi with one chunk per frame, idx1) with the rate, size
 * and frame count it is given. The video codecs are Windows' and are not rebuilt: the compressed
 * stream stores the frames uncompressed, as the DIBs it is handed. As on Windows, '\' in a path is
 * a separator.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>

#define AVIERR_OK 0
#define AVIERR_FILEOPEN ((int32_t)0x80044074)
#define AVIERR_MEMORY ((int32_t)0x80044067)
#define AVIIF_KEYFRAME 0x10
#define AVIF_HASINDEX 0x10
#define HEADER_BYTES 224 /* RIFF, LIST hdrl (avih, LIST strl (strh, strf)), LIST movi */

typedef struct
{
	uint32_t fccType, fccHandler, dwFlags, dwCaps;
	uint16_t wPriority, wLanguage;
	uint32_t dwScale, dwRate, dwStart, dwLength, dwInitialFrames, dwSuggestedBufferSize;
	uint32_t dwQuality, dwSampleSize;
	int32_t left, top, right, bottom;
	uint32_t dwEditCount, dwFormatChangeCount;
	char szName[64];
} AVISTREAMINFO;

typedef struct
{
	FILE *out;
	AVISTREAMINFO info;
	unsigned char format[40];
	uint32_t frames, maxFrameBytes, moviBytes, indexCount;
	uint32_t *index; /* offset and size of each frame, from the 'movi' four-character code */
} AviFile;

static void put32(FILE *f, uint32_t v)
{
	unsigned char b[4] = { v & 0xff, (v >> 8) & 0xff, (v >> 16) & 0xff, (v >> 24) & 0xff };
	fwrite(b, 1, 4, f);
}

static void put16(FILE *f, uint16_t v)
{
	fputc(v & 0xff, f);
	fputc(v >> 8, f);
}

static void fourcc(FILE *f, const char *code)
{
	fwrite(code, 1, 4, f);
}

void AVIFileInit(void)
{
}

void AVIFileExit(void)
{
}

int32_t AVIFileOpen(AviFile **ppfile, const char *szFile, uint32_t uMode, void *pclsidHandler)
{
	char *path = strdup(szFile);
	char *c;
	AviFile *file = calloc(1, sizeof(AviFile));
	for (c = path; *c; c++)
		if (*c == '\\') *c = '/';
	file->out = fopen(path, "wb");
	free(path);
	if (file->out == NULL)
	{
		free(file);
		return AVIERR_FILEOPEN;
	}
	/* Room for the headers, written with their final counts when the file is released. */
	fseek(file->out, HEADER_BYTES, SEEK_SET);
	*ppfile = file;
	return AVIERR_OK;
}

int32_t AVIFileCreateStream(AviFile *pfile, AviFile **ppavi, AVISTREAMINFO *psi)
{
	pfile->info = *psi;
	*ppavi = pfile;
	return AVIERR_OK;
}

int32_t AVIMakeCompressedStream(AviFile **ppsCompressed, AviFile *ppsSource, void *lpOptions, void *pclsidHandler)
{
	*ppsCompressed = ppsSource;
	return AVIERR_OK;
}

int32_t AVIStreamSetFormat(AviFile *pavi, int32_t lPos, void *lpFormat, int32_t cbFormat)
{
	memcpy(pavi->format, lpFormat, cbFormat < 40 ? cbFormat : 40);
	return AVIERR_OK;
}

int32_t AVIStreamWrite(AviFile *pavi, int32_t lStart, int32_t lSamples, void *lpBuffer, int32_t cbBuffer,
	uint32_t dwFlags, int32_t *plSampWritten, int32_t *plBytesWritten)
{
	uint32_t *grown = realloc(pavi->index, (pavi->frames + 1) * 2 * sizeof(uint32_t));
	if (grown == NULL) return AVIERR_MEMORY;
	pavi->index = grown;
	pavi->index[pavi->frames * 2] = 4 + pavi->moviBytes;
	pavi->index[pavi->frames * 2 + 1] = cbBuffer;
	fourcc(pavi->out, "00db");
	put32(pavi->out, cbBuffer);
	fwrite(lpBuffer, 1, cbBuffer, pavi->out);
	if (cbBuffer & 1) fputc(0, pavi->out);
	pavi->moviBytes += 8 + cbBuffer + (cbBuffer & 1);
	if ((uint32_t)cbBuffer > pavi->maxFrameBytes) pavi->maxFrameBytes = cbBuffer;
	pavi->frames++;
	if (plSampWritten) *plSampWritten = lSamples;
	if (plBytesWritten) *plBytesWritten = cbBuffer;
	return AVIERR_OK;
}

uint32_t AVIStreamRelease(AviFile *pavi)
{
	return 0;
}

uint32_t AVIFileRelease(AviFile *pfile)
{
	FILE *f = pfile->out;
	AVISTREAMINFO *si = &pfile->info;
	uint32_t i, indexBytes = pfile->frames * 16;
	uint32_t rate = si->dwRate ? si->dwRate : 1, scale = si->dwScale ? si->dwScale : 1;

	fourcc(f, "idx1");
	put32(f, indexBytes);
	for (i = 0; i < pfile->frames; i++)
	{
		fourcc(f, "00db");
		put32(f, AVIIF_KEYFRAME);
		put32(f, pfile->index[i * 2]);
		put32(f, pfile->index[i * 2 + 1]);
	}

	fseek(f, 0, SEEK_SET);
	fourcc(f, "RIFF");
	put32(f, HEADER_BYTES - 8 + pfile->moviBytes + 8 + indexBytes);
	fourcc(f, "AVI ");
	fourcc(f, "LIST");
	put32(f, 192);
	fourcc(f, "hdrl");
	fourcc(f, "avih");
	put32(f, 56);
	put32(f, (uint32_t)(1000000.0 * scale / rate));
	put32(f, pfile->maxFrameBytes * rate / scale);
	put32(f, 0);
	put32(f, AVIF_HASINDEX);
	put32(f, pfile->frames);
	put32(f, 0);
	put32(f, 1);
	put32(f, pfile->maxFrameBytes);
	put32(f, si->right - si->left);
	put32(f, si->bottom - si->top);
	for (i = 0; i < 4; i++) put32(f, 0);
	fourcc(f, "LIST");
	put32(f, 116);
	fourcc(f, "strl");
	fourcc(f, "strh");
	put32(f, 56);
	put32(f, si->fccType);
	fourcc(f, "DIB "); /* frames are stored uncompressed, whatever codec was asked for */
	put32(f, 0);
	put16(f, 0);
	put16(f, 0);
	put32(f, 0);
	put32(f, scale);
	put32(f, rate);
	put32(f, 0);
	put32(f, pfile->frames);
	put32(f, pfile->maxFrameBytes);
	put32(f, 0xffffffff);
	put32(f, 0);
	put16(f, si->left);
	put16(f, si->top);
	put16(f, si->right);
	put16(f, si->bottom);
	fourcc(f, "strf");
	put32(f, 40);
	fwrite(pfile->format, 1, 40, f);
	fourcc(f, "LIST");
	put32(f, 4 + pfile->moviBytes);
	fourcc(f, "movi");

	fclose(f);
	free(pfile->index);
	free(pfile);
	return 0;
}
