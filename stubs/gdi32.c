/*
 * Stand-in for the five functions of Windows' gdi32.dll that the client's Win32Support calls,
 * for Mono on Linux, where System.Drawing runs on libgdiplus. There a device context is the
 * native GpGraphics itself (Graphics.GetHdc returns it), and its cairo_t * is the field after
 * a 4-byte enum. A bitmap handle from Bitmap.GetHbitmap is a GpBitmap.
 */
#include <stddef.h>

typedef struct _cairo cairo_t;
typedef struct _cairo_surface cairo_surface_t;
typedef struct _GpGraphics { int backend; cairo_t *ct; } GpGraphics;
typedef void GpImage;

cairo_surface_t *cairo_get_target(cairo_t *cr);
cairo_t *cairo_create(cairo_surface_t *target);
void cairo_destroy(cairo_t *cr);
void cairo_clip_extents(cairo_t *cr, double *x1, double *y1, double *x2, double *y2);
void cairo_save(cairo_t *cr);
void cairo_restore(cairo_t *cr);
void cairo_identity_matrix(cairo_t *cr);
void cairo_set_source_surface(cairo_t *cr, cairo_surface_t *surface, double x, double y);
void cairo_set_operator(cairo_t *cr, int op);
void cairo_rectangle(cairo_t *cr, double x, double y, double width, double height);
void cairo_fill(cairo_t *cr);
void cairo_surface_flush(cairo_surface_t *surface);
#define CAIRO_OPERATOR_SOURCE 1

int GdipCreateBitmapFromScan0(int width, int height, int stride, int format, void *scan0, GpImage **bitmap);
int GdipGetImageGraphicsContext(GpImage *image, GpGraphics **graphics);
int GdipDrawImageI(GpGraphics *graphics, GpImage *image, int x, int y);
int GdipDeleteGraphics(GpGraphics *graphics);
int GdipDisposeImage(GpImage *image);
#define PixelFormat32bppARGB 0x26200A

/* each context made here, with the bitmap it draws on */
#define MAX_CONTEXTS 64
static struct { GpGraphics *graphics; GpImage *bitmap; } contexts[MAX_CONTEXTS];

/* A context on a new bitmap as large as the given one (read from cairo: GDI+ is busy while the
 * given context's DC is out). */
void *CreateCompatibleDC(GpGraphics *hdc)
{
	double x1, y1, x2, y2;
	cairo_t *probe = cairo_create(cairo_get_target(hdc->ct));
	GpImage *bitmap = NULL;
	GpGraphics *graphics = NULL;
	int i;

	cairo_clip_extents(probe, &x1, &y1, &x2, &y2);
	cairo_destroy(probe);
	if (GdipCreateBitmapFromScan0((int)(x2 - x1), (int)(y2 - y1), 0, PixelFormat32bppARGB, NULL, &bitmap) != 0)
		return NULL;
	GdipGetImageGraphicsContext(bitmap, &graphics);
	for (i = 0; i < MAX_CONTEXTS; i++) {
		if (contexts[i].graphics == NULL) {
			contexts[i].graphics = graphics;
			contexts[i].bitmap = bitmap;
			return graphics;
		}
	}
	GdipDeleteGraphics(graphics);
	GdipDisposeImage(bitmap);
	return NULL;
}

/* Draws the bitmap into the context at 0,0. */
void *SelectObject(GpGraphics *hdc, GpImage *hbitmap)
{
	GdipDrawImageI(hdc, hbitmap, 0, 0);
	return NULL;
}

/* Copies the rectangle of the source context onto the destination. */
int BitBlt(GpGraphics *hdc, int x, int y, int width, int height, GpGraphics *hdcSrc, int x1, int y1, unsigned int rop)
{
	cairo_surface_t *source = cairo_get_target(hdcSrc->ct);

	cairo_surface_flush(source);
	cairo_save(hdc->ct);
	cairo_identity_matrix(hdc->ct);
	cairo_set_source_surface(hdc->ct, source, x - x1, y - y1);
	cairo_set_operator(hdc->ct, CAIRO_OPERATOR_SOURCE);
	cairo_rectangle(hdc->ct, x, y, width, height);
	cairo_fill(hdc->ct);
	cairo_restore(hdc->ct);
	cairo_surface_flush(cairo_get_target(hdc->ct));
	return 1;
}

/* Frees a context made by CreateCompatibleDC and its bitmap. */
int DeleteDC(GpGraphics *hdc)
{
	int i;
	for (i = 0; i < MAX_CONTEXTS; i++) {
		if (contexts[i].graphics == hdc) {
			GdipDeleteGraphics(hdc);
			GdipDisposeImage(contexts[i].bitmap);
			contexts[i].graphics = NULL;
			return 1;
		}
	}
	return 0;
}

/* Frees the bitmap that Bitmap.GetHbitmap made. */
int DeleteObject(GpImage *hObject)
{
	return GdipDisposeImage(hObject) == 0;
}
