/*
 * NativeFilterImpl: the program's own native image routines, loaded through
 * DllImport("NativeFilterImpl.dll") (built here as libNativeFilterImpl.so). Only the functions the
 * program calls on its paths are here: GetCPUFeatures, transform_RGB32to_y800_c and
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
