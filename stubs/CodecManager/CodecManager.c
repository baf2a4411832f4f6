/*
 * Stand-in for the native codec library CodecManager.dll (and the codec/renderer DLLs it needs:
 * HikPlayM4, j2k-codec, avutil/avcodec/avformat, MediaLibrary, WestwoodDecoder/Encoder,
 * VideoRenderer) and for kernel32!LoadLibrary, as imported by Galvoza.Core.Codecs Wrappers.cs.
 * The Windows libraries cannot be had here. This one answers as a codec library that holds no
 * codec: sessions get handles, calls succeed, but nothing is decoded, encoded or drawn, and every
 * out pointer comes back NULL/0, so the callers run their own "no output" paths. An encoded file
 * is written as the raw input data, so an export leaves a file.
 * Built as libCodecManager.so by Galvoza.Core.Codecs.csproj; Galvoza.Core.Codecs.dll.config maps "kernel32" and
 * "CodecManager.dll" to it.
 */
#include <stdint.h>
#include <stdio.h>
#include <unistd.h>
#include <pthread.h>

typedef int32_t BOOL;

/* EncoderInfo / DecoderInfo / RenderInfo as marshalled by Wrappers.cs (read by no call here) */
typedef struct { const char *strInfoTag; int32_t nDataLen; void *abData; } CodecParam;

typedef struct { int32_t left, top, right, bottom; } RECT;
typedef struct { int32_t x, y; } UMPOINT;

typedef void (*OnResolutionChange)(int32_t, int32_t, int32_t, int32_t);
typedef void (*OnEncodedFrame)(int32_t, CodecParam *, uint64_t, uint64_t, uint32_t, int32_t, uint8_t *, void *, void *);
typedef void (*OnEncodedFrameRead)(int32_t, CodecParam *, uint64_t, uint64_t, uint32_t, int32_t, uint8_t *, int32_t, int32_t);
typedef UMPOINT (*OnSceneEvent)(int32_t, int32_t, int32_t, void *);

#define MAX_NODES 1024

static struct { int used; FILE *file; } s_nodes[MAX_NODES];
static pthread_mutex_t s_lock = PTHREAD_MUTEX_INITIALIZER;

/* Takes a free node; -1 when none is left or the output file cannot be created. */
static int32_t new_node(const char *strFileName)
{
    int32_t n = -1, i;
    pthread_mutex_lock(&s_lock);
    for (i = 0; i < MAX_NODES; i++)
    {
        if (!s_nodes[i].used)
        {
            s_nodes[i].file = NULL;
            if (strFileName != NULL && (s_nodes[i].file = fopen(strFileName, "wb")) == NULL)
                break;
            s_nodes[i].used = 1;
            n = i;
            break;
        }
    }
    pthread_mutex_unlock(&s_lock);
    return n;
}

static void no_output(void **ppBits, int32_t *pnLen, uint32_t *pwFlags, uint64_t *pnTs, void **ppInfo, int32_t *pnInfo)
{
    *ppBits = NULL; *pnLen = 0; *pwFlags = 0; *pnTs = 0; *ppInfo = NULL; *pnInfo = 0;
}

/* kernel32 */
void *LoadLibrary(const char *lpLibFileName)
{
    static int s_module;
    return (lpLibFileName != NULL && access(lpLibFileName, F_OK) == 0) ? (void *)&s_module : NULL;
}

/* Sessions */
int32_t CreateEncoder(int32_t fam, int32_t min, int32_t maj, int32_t w, int32_t h, CodecParam *enc, uint32_t nEnc)
{
    return new_node(NULL);
}

int32_t CreateTranscoder(int32_t famIn, int32_t minIn, int32_t majIn, int32_t famOut, int32_t minOut, int32_t majOut,
                         int32_t w, int32_t h, CodecParam *dec, uint32_t nDec, CodecParam *enc, uint32_t nEnc,
                         BOOL fNormaliseRes, uint32_t wFlags)
{
    return new_node(NULL);
}

int32_t CreateTranscoderEx(int32_t famIn, int32_t minIn, int32_t majIn, int32_t famOut, int32_t minOut, int32_t majOut,
                           int32_t w, int32_t h, CodecParam *dec, uint32_t nDec, CodecParam *enc, uint32_t nEnc,
                           BOOL fNormaliseRes, OnEncodedFrame pfn, uint32_t wFlags)
{
    return new_node(NULL);
}

int32_t CreateEncodedFile(int32_t fam, int32_t min, int32_t maj, int32_t nFileType, int32_t encW, int32_t encH,
                          CodecParam *dec, int32_t nDec, CodecParam *enc, int32_t nEnc, uint32_t wFlags,
                          const char *strFileName, OnEncodedFrame pfn, void *pUser)
{
    return new_node(strFileName);
}

int32_t CreateEncodedFileWithAudio(int32_t vFam, int32_t vMin, int32_t vStream, int32_t aFam, int32_t aMin, int32_t aStream,
                                   int32_t nFileType, int32_t encW, int32_t encH,
                                   CodecParam *vDec, int32_t nVDec, CodecParam *vEnc, int32_t nVEnc,
                                   CodecParam *aDec, int32_t nADec, CodecParam *aEnc, int32_t nAEnc,
                                   uint32_t wFlags, const char *strFileName)
{
    return new_node(strFileName);
}

int32_t CreateDecoderEx(int32_t fam, int32_t min, int32_t maj, int32_t w, int32_t h, uint32_t argbBg,
                        OnResolutionChange pfn, void *hwnd, CodecParam *dec, uint32_t nDec, BOOL fThrottle, uint32_t wFlags)
{
    return new_node(NULL);
}

int32_t CreateDecoder(int32_t fam, int32_t min, int32_t maj, int32_t w, int32_t h, uint32_t argbBg,
                      OnResolutionChange pfn, void *hwnd, BOOL fThrottle, uint32_t wFlags)
{
    return new_node(NULL);
}

int32_t CreateWpfVideoSession(int32_t fam, int32_t min, int32_t maj, OnResolutionChange pfnRes, OnSceneEvent pfnScene,
                              CodecParam *dec, uint32_t nDec, CodecParam *ren, uint32_t nRen, uint32_t wFlags)
{
    return new_node(NULL);
}

/* No codec: the file is only checked for, nothing is read back through the callback. */
int32_t OpenEncodedFile(const char *strFileName, int32_t nFileType, int32_t nMajorType, int64_t nStartOffset,
                        BOOL fThrottle, OnEncodedFrameRead pfn, uint32_t wFlags)
{
    if (strFileName == NULL || access(strFileName, R_OK) != 0)
        return -1;
    return new_node(NULL);
}

BOOL Start(int32_t nNode, int32_t wFlags, void **ppCodecInfo, int32_t *pnInfoLen)
{
    *ppCodecInfo = NULL;
    *pnInfoLen = 0;
    return 1;
}

BOOL Stop(int32_t nNode)
{
    return 1;
}

BOOL DisposeMediaNode(int32_t nNode)
{
    pthread_mutex_lock(&s_lock);
    if (nNode >= 0 && nNode < MAX_NODES && s_nodes[nNode].used)
    {
        if (s_nodes[nNode].file != NULL)
            fclose(s_nodes[nNode].file);
        s_nodes[nNode].file = NULL;
        s_nodes[nNode].used = 0;
    }
    pthread_mutex_unlock(&s_lock);
    return 1;
}

/* Data */
BOOL DecodeEncodedData(int32_t nDecoder, uint8_t *data, int32_t nOffset, int32_t length, uint64_t ts, uint32_t wFlags,
                       float fSpeed, BOOL fResync, CodecParam *dec, int32_t nDec, void **ppRenderStats, void **ppDecoderStats)
{
    *ppRenderStats = NULL;
    *ppDecoderStats = NULL;
    return 1;
}

BOOL DecodeEncodedDataEx(int32_t nDecoder, void *abData, int32_t nOffset, int32_t length, uint64_t ts, uint32_t wFlags,
                         float fSpeed, BOOL fResync, CodecParam *dec, int32_t nDec, void **ppRenderStats, void **ppDecoderStats)
{
    *ppRenderStats = NULL;
    *ppDecoderStats = NULL;
    return 1;
}

BOOL TranscodeMediaData(int32_t nTranscoder, uint8_t *abData, int32_t nOffset, int32_t nDataLen, int32_t nStreamID,
                        uint64_t ts, uint32_t dwFlags, void **ppBits, int32_t *pnLen, uint32_t *pwFlags, uint64_t *pnTs,
                        void **ppInfo, int32_t *pnInfo)
{
    no_output(ppBits, pnLen, pwFlags, pnTs, ppInfo, pnInfo);
    return 1;
}

/* Writes the input data to the node's encoded file, if it has one. */
BOOL TranscodeMediaDataEx(int32_t nTranscoder, uint8_t *abData, int32_t nOffset, int32_t nDataLen, int32_t nStreamID,
                          uint64_t ts, uint32_t dwFlags, CodecParam *dec, int32_t nDec, void **ppBits, int32_t *pnLen,
                          uint32_t *pwFlags, uint64_t *pnTs, void **ppInfo, int32_t *pnInfo)
{
    no_output(ppBits, pnLen, pwFlags, pnTs, ppInfo, pnInfo);
    pthread_mutex_lock(&s_lock);
    if (nTranscoder >= 0 && nTranscoder < MAX_NODES && s_nodes[nTranscoder].file != NULL && abData != NULL && nDataLen > 0)
        fwrite(abData + nOffset, 1, (size_t)nDataLen, s_nodes[nTranscoder].file);
    pthread_mutex_unlock(&s_lock);
    return 1;
}

BOOL EncodeSampleData(int32_t nNode, void *abData, int32_t nOffset, int32_t nDataLen, int32_t nSampleW, int32_t nSampleH,
                      int32_t nW, int32_t nH, int32_t nPitch, int32_t nStreamID, uint64_t ts, uint32_t wFlags,
                      void **ppBits, int32_t *pnLen, uint32_t *pwFlags, uint64_t *pnTs, void **ppInfo, int32_t *pnInfo)
{
    no_output(ppBits, pnLen, pwFlags, pnTs, ppInfo, pnInfo);
    return 1;
}

BOOL SetSampleFormat(int32_t nNode, int32_t nBpp, uint32_t nColourSpace, uint32_t nFourCC)
{
    return 1;
}

/* Rendering: there is no window to draw into */
BOOL ClearWindow(int32_t nDecoder) { return 1; }
void ResetTime(int32_t nDecoder) { }
BOOL SetWindow(int32_t nDecoder, void *hwnd) { return 1; }
BOOL Resync(int32_t nDecoder) { return 1; }
BOOL ThrottleSet(int32_t nDecoder, BOOL fThrottle) { return 1; }
BOOL VideoRegionZoom(int32_t nDecoder, RECT rcViewPort) { return 1; }
void ClrVideoRegionZoom(int32_t nDecoder) { }
void OnRedraw(int32_t nDecoder) { }
void *CaptureScreen(int32_t nDecoder) { return NULL; }

/* OSD */
BOOL SetOSDBitmap(int32_t nDecoder, void *hBitmap, void *hReplace, int32_t nAnchorPoint, UMPOINT ptOffset, BOOL fScale) { return 1; }
BOOL DeleteBitmap(int32_t nDecoder, void *hBitmap) { return 1; }
BOOL ClearOSDBitmap(int32_t nDecoder, void *hBitmap) { return 1; }
