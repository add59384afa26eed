/*
 * NativeFilterImpl: the program's own native image routines, loaded through
 * DllImport("NativeFilterImpl.dll") (built here as libNativeFilterImpl.so). Only the functions the
 * program calls on its paths are here: GetCPUFeatures, transform_RGB32to_y800_c, the colour
 * conversions BRARERIX's registered routines call at the C and SSE2 levels
 * (transform_YUV32_to_RGB32_c0, transform_RGB32_to_YUV32_c0, transform_RGB32_to_YUV8planar_c,
 * transform_YUV8planar_to_RGB32_sse2, transform_YUV16planar_to_RGB24/RGB32/RGB64), apply_lut and
 * detect_lines_y800.
 */
#include <stdint.h>
#include <stdlib.h>
#include <math.h>

/* Same layout as BRARERIX.Image.img_descriptor; pitch may be negative (bottom-up views). */
typedef struct
{
	uint32_t type;
	uint32_t dim_x;
	uint32_t dim_y;
	int32_t pitch;
	uint32_t length;
	uint8_t *pData;
} img_descriptor;

/* Bits of BRARERIX.Image.Algorithm.CPUFeatureFlags. This library has only plain C routines, so it
 * reports no optional features and the callers pick their C implementations. */
uint32_t GetCPUFeatures(void)
{
	return 0;
}

/* BGRA (RGB32) to 8-bit grey with the BT.601 luma weights. RGB32 rows are stored bottom-up and
 * Y800 rows top-down (as the Drawing plug-in's pixel reader and the snap search read them), so the
 * row order is turned over. */
void transform_RGB32to_y800_c(img_descriptor dst, img_descriptor src)
{
	uint32_t w = dst.dim_x < src.dim_x ? dst.dim_x : src.dim_x;
	uint32_t h = dst.dim_y < src.dim_y ? dst.dim_y : src.dim_y;
	for (uint32_t y = 0; y < h; y++)
	{
		const uint8_t *s = src.pData + (intptr_t)(h - 1 - y) * src.pitch;
		uint8_t *d = dst.pData + (intptr_t)y * dst.pitch;
		for (uint32_t x = 0; x < w; x++, s += 4)
			d[x] = (uint8_t)((29 * s[0] + 150 * s[1] + 77 * s[2] + 128) >> 8);
	}
}

/*
 * The colour conversions below use full-range BT.601: Y has the luma weights above, U and V are
 * centred on half the range. The RGB types (RGB24, RGB32, RGB64) keep their rows bottom-up, as
 * ImageData.FromBitmap views a bitmap; the YUV types (YUV32, YUV8planar, YUV16planar) keep them
 * top-down like Y800, whose rows the C# YUV8planar to Y800 routine copies straight from the Y
 * plane. So every conversion here turns the row order over. Planar types hold a Y, a U and a V
 * plane one after the other, each of pitch times height bytes.
 */
static int32_t clip(int32_t v, int32_t max)
{
	return v < 0 ? 0 : v > max ? max : v;
}

/* BGRA to Y, U, V; Y is the same as in transform_RGB32to_y800_c. */
static void rgb_to_yuv(const uint8_t *s, uint8_t *y, uint8_t *u, uint8_t *v)
{
	*y = (uint8_t)((29 * s[0] + 150 * s[1] + 77 * s[2] + 128) >> 8);
	*u = (uint8_t)clip((128 * s[0] - 85 * s[1] - 43 * s[2] + 32896) >> 8, 255);
	*v = (uint8_t)clip((-21 * s[0] - 107 * s[1] + 128 * s[2] + 32896) >> 8, 255);
}

/* Y, U, V (U and V already less their centre) to B, G, R in 0..max. */
static void yuv_to_rgb(int32_t y, int32_t u, int32_t v, int32_t max, int32_t *bgr)
{
	bgr[0] = clip(y + (int32_t)((116130LL * u + 32768) >> 16), max);
	bgr[1] = clip(y - (int32_t)((22554LL * u + 46802LL * v + 32768) >> 16), max);
	bgr[2] = clip(y + (int32_t)((91881LL * v + 32768) >> 16), max);
}

/* RGB32 to YUV32 (U, Y, V, pad); the pad byte takes the alpha byte. */
void transform_RGB32_to_YUV32_c0(uint8_t *dest_ptr, int dest_pitch, const uint8_t *src_ptr, int src_pitch, int pixel_per_line, int lines)
{
	for (int y = 0; y < lines; y++)
	{
		const uint8_t *s = src_ptr + (intptr_t)(lines - 1 - y) * src_pitch;
		uint8_t *d = dest_ptr + (intptr_t)y * dest_pitch;
		for (int x = 0; x < pixel_per_line; x++, s += 4, d += 4)
		{
			rgb_to_yuv(s, &d[1], &d[0], &d[2]);
			d[3] = s[3];
		}
	}
}

/* YUV32 to RGB32; the alpha byte takes the pad byte. */
void transform_YUV32_to_RGB32_c0(uint8_t *dest_ptr, int dest_pitch, const uint8_t *src_ptr, int src_pitch, int pixel_per_line, int lines)
{
	int32_t bgr[3];
	for (int y = 0; y < lines; y++)
	{
		const uint8_t *s = src_ptr + (intptr_t)(lines - 1 - y) * src_pitch;
		uint8_t *d = dest_ptr + (intptr_t)y * dest_pitch;
		for (int x = 0; x < pixel_per_line; x++, s += 4, d += 4)
		{
			yuv_to_rgb(s[1], s[0] - 128, s[2] - 128, 255, bgr);
			d[0] = (uint8_t)bgr[0];
			d[1] = (uint8_t)bgr[1];
			d[2] = (uint8_t)bgr[2];
			d[3] = s[3];
		}
	}
}

/* RGB32 to YUV8planar, with the planes at the destination's pitch. */
void transform_RGB32_to_YUV8planar_c(img_descriptor dst, img_descriptor src)
{
	uint32_t w = dst.dim_x < src.dim_x ? dst.dim_x : src.dim_x;
	uint32_t h = dst.dim_y < src.dim_y ? dst.dim_y : src.dim_y;
	intptr_t plane = (intptr_t)dst.pitch * dst.dim_y;
	for (uint32_t y = 0; y < h; y++)
	{
		const uint8_t *s = src.pData + (intptr_t)(h - 1 - y) * src.pitch;
		uint8_t *d = dst.pData + (intptr_t)y * dst.pitch;
		for (uint32_t x = 0; x < w; x++, s += 4)
			rgb_to_yuv(s, &d[x], &d[x + plane], &d[x + 2 * plane]);
	}
}

/* YUV8planar with packed planes (pitch = width) to RGB32, alpha 255. Plain C despite the name,
 * which is the one the SSE2-level routine imports. */
void transform_YUV8planar_to_RGB32_sse2(uint8_t *dest_ptr, int dest_pitch, const uint8_t *src_ptr, int pixel_per_line, int lines)
{
	intptr_t plane = (intptr_t)pixel_per_line * lines;
	int32_t bgr[3];
	for (int y = 0; y < lines; y++)
	{
		const uint8_t *s = src_ptr + (intptr_t)y * pixel_per_line;
		uint8_t *d = dest_ptr + (intptr_t)(lines - 1 - y) * dest_pitch;
		for (int x = 0; x < pixel_per_line; x++, d += 4)
		{
			yuv_to_rgb(s[x], s[x + plane] - 128, s[x + 2 * plane] - 128, 255, bgr);
			d[0] = (uint8_t)bgr[0];
			d[1] = (uint8_t)bgr[1];
			d[2] = (uint8_t)bgr[2];
			d[3] = 255;
		}
	}
}

/* YUV16planar (16-bit samples, U and V centred on 32768) to RGB24 or RGB32 (the high bytes) or
 * RGB64 (16-bit B, G, R, A), by bytes per pixel; alpha is opaque. */
static void yuv16planar_to_rgb(img_descriptor dst, img_descriptor src, int bpp)
{
	uint32_t w = dst.dim_x < src.dim_x ? dst.dim_x : src.dim_x;
	uint32_t h = dst.dim_y < src.dim_y ? dst.dim_y : src.dim_y;
	intptr_t plane = (intptr_t)src.pitch * src.dim_y / 2;
	int32_t bgr[3];
	for (uint32_t y = 0; y < h; y++)
	{
		const uint16_t *s = (const uint16_t *)(src.pData + (intptr_t)y * src.pitch);
		uint8_t *d = dst.pData + (intptr_t)(h - 1 - y) * dst.pitch;
		for (uint32_t x = 0; x < w; x++, d += bpp)
		{
			yuv_to_rgb(s[x], s[x + plane] - 32768, s[x + 2 * plane] - 32768, 65535, bgr);
			if (bpp == 8)
			{
				uint16_t *d16 = (uint16_t *)d;
				d16[0] = (uint16_t)bgr[0];
				d16[1] = (uint16_t)bgr[1];
				d16[2] = (uint16_t)bgr[2];
				d16[3] = 65535;
				continue;
			}
			d[0] = (uint8_t)(bgr[0] >> 8);
			d[1] = (uint8_t)(bgr[1] >> 8);
			d[2] = (uint8_t)(bgr[2] >> 8);
			if (bpp == 4)
				d[3] = 255;
		}
	}
}

/* cpu_features picks among optimized paths; there is only the plain one here. */
void transform_YUV16planar_to_RGB24(img_descriptor dst, img_descriptor src, uint32_t cpu_features)
{
	yuv16planar_to_rgb(dst, src, 3);
}

void transform_YUV16planar_to_RGB32(img_descriptor dst, img_descriptor src, uint32_t cpu_features)
{
	yuv16planar_to_rgb(dst, src, 4);
}

void transform_YUV16planar_to_RGB64(img_descriptor dst, img_descriptor src, uint32_t cpu_features)
{
	yuv16planar_to_rgb(dst, src, 8);
}

/* Maps each channel of an RGB32 image through its table, in place; table values are clipped to
 * 0..255. Each table must have 256 entries. */
void apply_lut(uint8_t *dstPtr, int32_t width, int32_t height, int32_t stride, const int32_t *lut_r, const int32_t *lut_g, const int32_t *lut_b)
{
	for (int32_t y = 0; y < height; y++)
	{
		uint8_t *d = dstPtr + (intptr_t)y * stride;
		for (int32_t x = 0; x < width; x++, d += 4)
		{
			d[0] = (uint8_t)clip(lut_b[d[0]], 255);
			d[1] = (uint8_t)clip(lut_g[d[1]], 255);
			d[2] = (uint8_t)clip(lut_r[d[2]], 255);
		}
	}
}

#define EDGE_THRESHOLD 80.0f   /* Sobel magnitude: a step of about 20 grey levels */
#define ANGLE_TOLERANCE 0.3927f /* 22.5 degrees */
#define MIN_PIXELS 8
#define MAX_THICKNESS 1.0f     /* standard deviation across the segment, in pixels */

static float angle_diff(float a, float b)
{
	float d = fabsf(a - b);
	return d > (float)M_PI ? 2.0f * (float)M_PI - d : d;
}

/*
 * Finds straight edge segments in a packed 8-bit grey image (stride = width): Sobel gradients,
 * thinning by non-maximum suppression along the gradient, then 8-connected regions of edge pixels
 * whose gradient direction stays within 22.5 degrees of the region's first pixel. A region that is
 * long and thin becomes one segment along its principal axis. Writes x1, y1, x2, y2 per segment.
 */
void detect_lines_y800(const uint8_t *src, int width, int height, float *out_lines, int *out_count, int max_lines)
{
	int n = width * height, count = 0;
	*out_count = 0;
	if (width < 3 || height < 3)
		return;
	float *mag = calloc(n, sizeof(float)), *ang = calloc(n, sizeof(float));
	uint8_t *edge = calloc(n, 1);
	int *stack = malloc(n * sizeof(int)), *region = malloc(n * sizeof(int));
	if (!mag || !ang || !edge || !stack || !region)
		goto done;

	for (int y = 1; y < height - 1; y++)
		for (int x = 1; x < width - 1; x++)
		{
			const uint8_t *p = src + y * width + x;
			int gx = (p[-width + 1] + 2 * p[1] + p[width + 1]) - (p[-width - 1] + 2 * p[-1] + p[width - 1]);
			int gy = (p[width - 1] + 2 * p[width] + p[width + 1]) - (p[-width - 1] + 2 * p[-width] + p[-width + 1]);
			mag[y * width + x] = sqrtf((float)(gx * gx + gy * gy));
			ang[y * width + x] = atan2f((float)gy, (float)gx);
		}

	for (int y = 1; y < height - 1; y++)
		for (int x = 1; x < width - 1; x++)
		{
			int i = y * width + x;
			if (mag[i] < EDGE_THRESHOLD)
				continue;
			/* the neighbour along the gradient, quantized to 45 degrees */
			float a = ang[i] < 0 ? ang[i] + (float)M_PI : ang[i];
			int q = (int)floorf(a / (float)(M_PI / 4) + 0.5f) & 3;
			int step = q == 0 ? 1 : q == 1 ? width + 1 : q == 2 ? width : width - 1;
			if (mag[i] >= mag[i - step] && mag[i] > mag[i + step])
				edge[i] = 1;
		}

	for (int seed = 0; seed < n && count < max_lines; seed++)
	{
		if (edge[seed] != 1)
			continue;
		int top = 0, size = 0;
		float a0 = ang[seed];
		edge[seed] = 2;
		stack[top++] = seed;
		while (top > 0)
		{
			int i = stack[--top], x = i % width, y = i / width;
			region[size++] = i;
			for (int dy = -1; dy <= 1; dy++)
				for (int dx = -1; dx <= 1; dx++)
				{
					int nx = x + dx, ny = y + dy, j = ny * width + nx;
					if (nx < 0 || ny < 0 || nx >= width || ny >= height || edge[j] != 1)
						continue;
					if (angle_diff(ang[j], a0) > ANGLE_TOLERANCE)
						continue;
					edge[j] = 2;
					stack[top++] = j;
				}
		}
		if (size < MIN_PIXELS)
			continue;

		/* principal axis of the region's pixels */
		double mx = 0, my = 0, sxx = 0, syy = 0, sxy = 0;
		for (int k = 0; k < size; k++)
		{
			mx += region[k] % width;
			my += region[k] / width;
		}
		mx /= size;
		my /= size;
		for (int k = 0; k < size; k++)
		{
			double dx = region[k] % width - mx, dy = region[k] / width - my;
			sxx += dx * dx;
			syy += dy * dy;
			sxy += dx * dy;
		}
		sxx /= size;
		syy /= size;
		sxy /= size;
		double tr = sxx + syy, det = sxx * syy - sxy * sxy;
		double l2 = tr / 2 - sqrt(tr * tr / 4 - det);
		if (l2 > MAX_THICKNESS * MAX_THICKNESS)
			continue;
		double theta = 0.5 * atan2(2 * sxy, sxx - syy), ux = cos(theta), uy = sin(theta);
		double tmin = 0, tmax = 0;
		for (int k = 0; k < size; k++)
		{
			double t = (region[k] % width - mx) * ux + (region[k] / width - my) * uy;
			if (t < tmin) tmin = t;
			if (t > tmax) tmax = t;
		}
		float *line = out_lines + 4 * count++;
		line[0] = (float)(mx + tmin * ux);
		line[1] = (float)(my + tmin * uy);
		line[2] = (float)(mx + tmax * ux);
		line[3] = (float)(my + tmax * uy);
	}
	*out_count = count;

done:
	free(mag);
	free(ang);
	free(edge);
	free(stack);
	free(region);
}
