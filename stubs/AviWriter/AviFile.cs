// Stand-in for the AviWriter library (a Video-for-Windows wrapper, not to be had here): writes an
// AVI (RIFF) file with one video stream: hdrl (avih, strl with strh and a BITMAPINFOHEADER strf),
// the frames in the movi list and an idx1 index. Frames are taken as DIBs (see AviCodec.Encode).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;

namespace AviWriter
{
	public class AviFile : IDisposable
	{
		readonly object _lock = new object();
		readonly AviCodec _codec;
		readonly int _width, _height;
		readonly float _fps;
		readonly List<KeyValuePair<int, int>> _index = new List<KeyValuePair<int, int>>();
		BinaryWriter _w;
		long _movi;
		int _maxSize;

		public AviFile(string file, AviCodec codec, int width, int height, float fps)
		{
			if (codec == null || width <= 0 || height <= 0 || fps <= 0)
				throw new ArgumentException("No codec, size or frame rate");
			_codec = codec;
			_width = width;
			_height = height;
			_fps = fps;
			_w = new BinaryWriter(new FileStream(file, FileMode.Create, FileAccess.Write));
			WriteHeaders();
			_movi = _w.BaseStream.Position;
			Fcc("LIST");
			_w.Write(0);
			Fcc("movi");
		}

		int StrfSize => 40 + (_codec.BitCount == 8 ? 1024 : 0);

		string ChunkId => _codec.IsCompressed ? "00dc" : "00db";

		void Fcc(string s)
		{
			_w.Write(Encoding.ASCII.GetBytes(s));
		}

		void WriteHeaders()
		{
			int frames = _index.Count, sizeImage = (_width * _codec.BitCount / 8 + 3 & ~3) * _height;
			Fcc("RIFF");
			_w.Write(0);
			Fcc("AVI ");
			Fcc("LIST");
			_w.Write(152 + StrfSize);
			Fcc("hdrl");
			Fcc("avih");
			_w.Write(56);
			_w.Write((int)Math.Round(1000000 / _fps));
			_w.Write((int)(_maxSize * _fps));
			_w.Write(0);
			_w.Write(0x10); // AVIF_HASINDEX
			_w.Write(frames);
			_w.Write(0);
			_w.Write(1);
			_w.Write(_maxSize);
			_w.Write(_width);
			_w.Write(_height);
			_w.Write(new byte[16]);
			Fcc("LIST");
			_w.Write(76 + StrfSize);
			Fcc("strl");
			Fcc("strh");
			_w.Write(56);
			Fcc("vids");
			Fcc(_codec.IsCompressed ? "MJPG" : "DIB ");
			_w.Write(new byte[12]); // flags, priority, language, initial frames
			_w.Write(1000);
			_w.Write((int)Math.Round(_fps * 1000));
			_w.Write(0);
			_w.Write(frames);
			_w.Write(_maxSize);
			_w.Write(-1);
			_w.Write(0);
			_w.Write((short)0);
			_w.Write((short)0);
			_w.Write((short)_width);
			_w.Write((short)_height);
			Fcc("strf");
			_w.Write(StrfSize);
			_w.Write(40);
			_w.Write(_width);
			_w.Write(_height);
			_w.Write((short)1);
			_w.Write((short)_codec.BitCount);
			if (_codec.IsCompressed)
				Fcc("MJPG");
			else
				_w.Write(0);
			_w.Write(sizeImage);
			_w.Write(0L);
			_w.Write(_codec.BitCount == 8 ? 256 : 0);
			_w.Write(0);
			for (int i = 0; _codec.BitCount == 8 && i < 256; i++)
				_w.Write(i * 0x010101);
		}

		/// <summary>Appends one frame (called from the device thread); after Dispose it is dropped.</summary>
		public void AddFrame(Bitmap bmp)
		{
			if (bmp.Width != _width || bmp.Height != _height)
				throw new ArgumentException("Frame size differs from the file's");
			byte[] data = _codec.Encode(bmp);
			lock (_lock)
			{
				if (_w == null)
					return;
				_index.Add(new KeyValuePair<int, int>((int)(_w.BaseStream.Position - _movi - 8), data.Length));
				Fcc(ChunkId);
				_w.Write(data.Length);
				_w.Write(data);
				if ((data.Length & 1) != 0)
					_w.Write((byte)0);
				_maxSize = Math.Max(_maxSize, data.Length);
			}
		}

		/// <summary>Writes the index, the frame counts and the sizes, and closes the file.</summary>
		public void Dispose()
		{
			lock (_lock)
			{
				if (_w == null)
					return;
				long end = _w.BaseStream.Position;
				Fcc("idx1");
				_w.Write(_index.Count * 16);
				foreach (KeyValuePair<int, int> e in _index)
				{
					Fcc(ChunkId);
					_w.Write(0x10); // AVIIF_KEYFRAME
					_w.Write(e.Key);
					_w.Write(e.Value);
				}
				long length = _w.BaseStream.Position;
				_w.Seek(0, SeekOrigin.Begin);
				WriteHeaders();
				_w.Seek(4, SeekOrigin.Begin);
				_w.Write((int)(length - 8));
				_w.Seek((int)_movi + 4, SeekOrigin.Begin);
				_w.Write((int)(end - _movi - 8));
				_w.Close();
				_w = null;
			}
		}
	}
}
