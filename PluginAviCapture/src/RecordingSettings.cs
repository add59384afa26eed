/*
 * Holds the recording options shown by the recording settings dialog, filled with defaults on
 * construction. Override copies every property from another instance onto this one.
 */
using System;
using System.Drawing.Design;

using PluginInterface;
using Util;

namespace PluginAviCapture
{
	public class RecordingSettings
	{
		public string ContainerType { get; set; }
		public string Codec { get; set; }
		public bool Uncompressed { get; set; }
		public bool Unspecified { get; set; }
		public bool AutomatedFilenameEnabled { get; set; }
		public string TargetDirectory { get; set; }
		public string FilenamePrefix { get; set; }
		public bool IndexEnabled { get; set; }
		public int Index { get; set; }
		public bool TimeStampEnabled { get; set; }
		public int TimeStampMode { get; set; }
		public string VideoFileName { get; set; }
		public bool StopAfterTimeEnabled { get; set; }
		public string StopAfterTime { get; set; }
		public bool StopAfterFrameNumberEnabled { get; set; }
		public int StopAfterFrameNumber { get; set; }
		public bool CaptureOneOutOfEnabled { get; set; }
		public int CaptureOneOutOf { get; set; }

		/// <summary>
		/// Defaults: "Avi" container, the "DV Video Encoder" codec name and every optional feature
		/// disabled. Paths point into the user's Personal folder, and VideoFileName appends
		/// "\video.avi" with a backslash.
		/// </summary>
		public RecordingSettings()
		{
			this.ContainerType = "Avi";
			this.Codec = "DV Video Encoder";
			this.Uncompressed = false;
			this.Unspecified = false;
			this.AutomatedFilenameEnabled = false;
			this.TargetDirectory = System.Environment.GetFolderPath(System.Environment.
			                                               SpecialFolder.Personal);
			this.FilenamePrefix = "video";
			this.IndexEnabled = false;
			this.Index = 0;
			this.TimeStampEnabled = false;
			this.TimeStampMode = 0;
			this.VideoFileName = System.Environment.GetFolderPath(System.Environment.
			                                               SpecialFolder.Personal) + "\\video.avi";
			this.StopAfterTimeEnabled = false;
			// Stored as text; nothing in this class checks or parses its format.
			this.StopAfterTime = "00:01:00";
			this.StopAfterFrameNumberEnabled = false;
			this.StopAfterFrameNumber = 10;
			this.CaptureOneOutOfEnabled = false;
			// Used only when CaptureOneOutOfEnabled is set, which is false by default.
			this.CaptureOneOutOf = 5;
		}

		/// <summary>
		/// Assigns every property from the argument with no validation, so the values are taken
		/// exactly as given; a null argument throws a NullReferenceException on the first access.
		/// </summary>
		public void Override(RecordingSettings settings)
		{
			this.ContainerType = settings.ContainerType;
			this.Codec = settings.Codec;
			this.Uncompressed = settings.Uncompressed;
			this.Unspecified = settings.Unspecified;
			this.AutomatedFilenameEnabled = settings.AutomatedFilenameEnabled;
			this.TargetDirectory = settings.TargetDirectory;
			this.FilenamePrefix = settings.FilenamePrefix;
			this.IndexEnabled = settings.IndexEnabled;
			this.Index = settings.Index;
			this.TimeStampEnabled = settings.TimeStampEnabled;
			this.TimeStampMode = settings.TimeStampMode;
			this.VideoFileName = settings.VideoFileName;
			this.StopAfterTime = settings.StopAfterTime;
			this.StopAfterTimeEnabled = settings.StopAfterTimeEnabled;
			this.StopAfterFrameNumber = settings.StopAfterFrameNumber;
			this.StopAfterFrameNumberEnabled = settings.StopAfterFrameNumberEnabled;
			this.CaptureOneOutOfEnabled = settings.CaptureOneOutOfEnabled;
			this.CaptureOneOutOf = settings.CaptureOneOutOf;
		}
	}
}
