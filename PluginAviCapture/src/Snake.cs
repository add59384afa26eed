/*
 * A grid snake game: the constructor builds a 24 by 16 map and places food on a free cell, KeyDown
 * chooses the next heading, Update moves the snake one cell at most every 300 ms and grows it on
 * reaching the food, and Render draws grid, food and snake inside a bordered area of the given
 * size. Key handler and Update share the heading through volatile fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using Rendering;

namespace PluginAviCapture
{
	class Snake
	{
		private int _width = 24;
		private int _height = 16;

		int _pX = 10;
		int _pY = 5;
		volatile int _dir = 2; // 0 down, 1 right, 2 up, 3 left
		volatile int _moved = 2; // the heading of the last step
		/// <summary>
		/// Index 0 is the head; each later point is the next segment towards the tail.
		/// </summary>
		private List<Point> _player = new List<Point> { new Point(10, 10), new Point(9, 10), new Point(8, 10), new Point(7, 10), new Point(6, 10) };
		int[][] _map;
		/// <summary>
		/// Starts at 0, so the first Update call moves at once.
		/// </summary>
		long _timer;

		/// <summary>
		/// The food cell read by Update and Render; the map marks only the first food cell, later
		/// spawns set just this point.
		/// </summary>
		Point dst;

		public Snake()
		{
			// Map beinhaltet: 1 = Essen
			_map = new int[_height][];
			for (int i = 0; i < _height; i++)
				_map[i] = new int[_width];

			Random r = new Random();
			// Random.Next excludes its upper bound, so every column and row can be picked.
			int x = r.Next(0, _width);
			int y = r.Next(0, _height);

			// Rerolls until the cell is not under the snake.
			while (_player.Any(p => p.X == x && p.Y == y))
			{
				x = r.Next(0, _width);
				y = r.Next(0, _height);
			}

			_map[y][x] = 1;
			dst = new Point(x, y);
		}

		private void SpawnDst()
		{
			Random r = new Random();
			int x = r.Next(0, _width);
			int y = r.Next(0, _height);

			while (_player.Any(p => p.X == x && p.Y == y))
			{
				x = r.Next(0, _width);
				y = r.Next(0, _height);
			}

			dst = new Point(x, y);
		}

		/// <summary>
		/// A tick is 100 ns, so dividing by TicksPerMillisecond (10,000) yields milliseconds.
		/// </summary>
		private long Millisecs { get { return DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond; } }

		public void KeyDown(object sender, KeyEventArgs e)
		{
			// A turn is accepted only at right angles to the heading of the last step, so the snake
			// cannot reverse onto itself, even with two turns within one step.
			switch (_moved)
			{
				case 0:
					if (e.KeyCode == Keys.Left) _dir = 3;
					if (e.KeyCode == Keys.Right) _dir = 1;
					break;
				case 1:
					if (e.KeyCode == Keys.Up) _dir = 2;
					if (e.KeyCode == Keys.Down) _dir = 0;
					break;
				case 2:
					if (e.KeyCode == Keys.Left) _dir = 3;
					if (e.KeyCode == Keys.Right) _dir = 1;
					break;
				case 3:
					if (e.KeyCode == Keys.Up) _dir = 2;
					if (e.KeyCode == Keys.Down) _dir = 0;
					break;
			}
		}

		public void Update(int width, int height)
		{
			// Zeitdifferenz
			long ms = Millisecs;
			long diff = ms - _timer;

			// 300 ms => ca. 3 mal pro Sekunde
			if (diff > 300)
			{
				_timer = ms;

				Point last = _player[0];
				// Committing the heading here lets KeyDown judge turns against the step actually
				// taken.
				_moved = _dir;
				switch (_moved)
				{
					case 0: _player[0] = new Point(last.X, last.Y + 1); break;
					case 1: _player[0] = new Point(last.X + 1, last.Y); break;
					case 2: _player[0] = new Point(last.X, last.Y - 1); break;
					case 3: _player[0] = new Point(last.X - 1, last.Y); break;
				}

				// Each segment takes its predecessor's old place; afterwards last holds the old
				// tail cell, e.g. moving up from (10,10)…(6,10), the head goes to (10,9) and last
				// is (6,10).
				for (int i = 1; i < _player.Count; i++)
				{
					Point t = _player[i];
					_player[i] = new Point(last.X, last.Y);
					last = t;
				}

				if (_player[0].Equals(dst))
				{
					// Appending the old tail cell grows the snake by one without a gap.
					_player.Add(last);
					SpawnDst();
				}
			}
		}

		public void Render(IRenderer g, int width, int height)
		{
			
			// Hintergrund
			g.Color = Color.Black;
			g.DrawFilledRectangle(0, 0, width, height);

            g.Color = Color.White;
            g.LineWidth = 2.0f;
            g.DrawRectangle(new RectangleF(20, 30, width - 40, height - 50));

			// Cell size, e.g. width 520 gives (520 - 40) / 24 = 20 px per column.
			float w = (float)(width - 40) / _width;
			float h = (float)(height - 50) / _height;
			float aX = 20;
			float aY = 30;

			// Rasterzelle
			RectangleF r = new RectangleF(0, 0, w, h);

			for (int y = 0; y < _height; y++)
			{
				for (int x = 0; x < _width; x++)
				{
					r.X = aX + x * w;
					r.Y = aY + y * h;
					g.DrawRectangle(r);
				}
			}

			// Food zeigen
			g.Color = Color.Red;
			float x1 = dst.X * w + aX;
			float y1 = dst.Y * h + aY;
			g.DrawFilledRectangle(x1, y1, r.Width, r.Height);

			// Spieler zeichnen
			g.Color = Color.Green;
			foreach (Point p in _player)
				g.DrawFilledRectangle(aX + p.X * w, aY + p.Y * h, w, h);

            g.LineWidth = 1;
		    
		}

		
	}
}
