/*
 * Records the camera's live images into an AVI file from a ribbon tab where the user picks a codec
 * and a target file and can start, pause or stop recording. Device_ImageReady does the capture:
 * while _isRunning is set and _isPaused is clear, it converts each frame to RGB32 and flips it. It
 * then draws other plugins' overlays onto it, copies it into a bitmap the size of the current
 * video format and appends that to _aviFile. The UI thread sets these flags and _aviFile through
 * StartAvi, PauseAvi and StopAvi, which refresh the buttons via UpdateGui. The constructor builds
 * the menu items that OnLoad and UpdateInfo then use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using PluginInterface;
using ImageSource;
using Util;
using System.Threading;
using Rendering;

namespace PluginAviCapture
{
	/// <summary>
	/// Registers the factory for video plugins; it creates PluginAviCapture instances under the
	/// name passed to the base constructor.
	/// </summary>
	[PluginExport(PluginType.Video)]
	public class PluginAviCaptureFactory : PluginFactory<PluginAviCapture>
	{
		public PluginAviCaptureFactory() : base("Avi Capture") {}
	}

	public class PluginAviCapture : PluginInterface.Plugin
	{
		/// <summary>
		/// Menu tab and group names. The fields are static and InitializeComponent replaces them
		/// with localized strings, so every instance shares the last values written.
		/// </summary>
		private struct MENU
		{
			public static string Tab = "Avi Capture";
			public static string Group = "Control";
			public static string Codec = "Codec";
			public static string Dialog = "Dialog";
			public static string Info = "Info";
		}

		/// <summary>
		/// Recording options with the same property names as RecordingSettings. Index is a string
		/// here but an int there, so instances of the two types cannot be passed to each other's
		/// Override.
		/// </summary>
		public class Settings
		{
			public string ContainerType { get; set; }
			public string Codec { get; set; }
			public bool Uncompressed { get; set; }
			public bool Unspecified { get; set; }
			public bool AutomatedFilenameEnabled { get; set; }
			public string TargetDirectory { get; set; }
			public string FilenamePrefix { get; set; }
			public bool IndexEnabled { get; set; }
			public string Index { get; set; }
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
			/// Copies each property of the argument onto this instance; a null argument throws on
			/// the first read.
			/// </summary>
			public void Override(Settings settings)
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
		
		/// <summary>
		/// Written on the UI thread and read for every frame in Device_ImageReady; volatile makes
		/// each read see the latest write.
		/// </summary>
		private volatile bool _isRunning = false;
		private volatile bool _isPaused = false;
		private AviWriter.AviFile _aviFile = null;
		private AviWriter.AviCodec _currentCodec = null;

		/// <summary>
		/// Buffer passed by ref to CreateRGB32Bitmap so the frame conversion can reuse it across
		/// frames.
		/// </summary>
		private Bitmap _captureBitmap = null;
		private Snake _snake = null;
		private string _filename = System.Environment.GetFolderPath(
								   System.Environment.SpecialFolder.Personal) + "\\video0.avi";
		/// <summary>
		/// Target bitmap for AddFrame, kept across frames and rebuilt only when the video format
		/// size changes.
		/// </summary>
		private Bitmap _aviBitmap = null;
		
		private IMenuButton _cmdStart;
		private IMenuButton _cmdPause;
		private IMenuButton _cmdStop;
		private IMenuButton _cmdCodecProperties;
		private IMenuListButton _lstCodecs;
		private IMenuButton _cmdFilename;
		private IMenuButton _cmdRecordingSettings;
		private IMenuLabel _lblFilename;
		private IMenuLabel _lblCodecName;

		public PluginAviCapture(IPluginContext ctx) : base(ctx)
		{
			// Creates the menu items in the constructor, because OnLoad calls UpdateInfo, which
			// writes to the labels created here.
			InitializeComponent();
		}

		public override void OnLoad()
		{
			UpdateInfo();

			this.Context.DeviceChange += this.Context_DeviceChange;
			this.Context.DeviceChanged += this.Context_DeviceChanged;
			
			this.Context.LiveViewRenderOverlay += this.Context_LiveViewRenderOverlay;
			// The tab stays disabled until Context_DeviceChanged sees a valid device.
			this.RibbonUiEnabled = false;
		}
		
		/// <summary>
		/// Only sets renderer state (linear filtering, alpha 0.66, no scaling or rotation); it
		/// draws nothing itself.
		/// </summary>
		private void Context_LiveViewRenderOverlay(object sender, RenderOverlayEventArgs e)
		{
			e.Renderer.Filter = FilterMode.Linear;
			e.Renderer.Blending = BlendMode.Alpha;
			e.Renderer.Color = Color.White;
			e.Renderer.Alpha = 0.66f;
			e.Renderer.Scaling = new SizeF(1.0f, 1.0f);
			e.Renderer.Rotation = 0.0f;
		}
		
		/// <summary>
		/// False, so the overlay loop in Device_ImageReady skips this plugin if it is among the
		/// enabled plugins.
		/// </summary>
		public override bool HasOverlay => false;
		
		public override void RenderOverlay(Bitmap image) {}

		public override void OnClose()
		{
			try
			{
				// StopAvi returns early when not recording; CleanUp then disposes any remaining
				// file and the current codec regardless.
				StopAvi();
				CleanUp();
			}
			catch(Exception exp)
			{
				Log.WriteException(exp);
			}
		}

		public override void SetLanguage(string lang)
		{
			LocalizationManager.Resource = Localization.ResourceManager;
			LocalizationManager.UpdateFields(this.GetType().Name, this);
		}

		private void Context_DeviceChange(object sender, EventArgs e)
		{
			//live session will stop, so we have to stop our avi capturing
			if(_isRunning)
			{
				MessageBox.Show(this.Context.MainForm,
				                Localization.Strings_CaptureIsRunning, "IC Measure",
				                MessageBoxButtons.OK);
				this.StopAvi();
			}
		}

		private void Context_DeviceChanged(object sender, EventArgs e)
		{
			// Frames reach Device_ImageReady only through the subscription made here.
			if(this.Context.Device != null && this.Context.Device.DeviceValid)
			{
				this.RibbonUiEnabled = true;
				this.Context.Device.ImageReady += this.Device_ImageReady;
				this.Context.Device.PropertyBeforeChange += this.Device_PropertyBeforeChange;
				
				this.Context.Device.LiveStarted += delegate(object s, EventArgs ee)
				{
					this.RibbonUiEnabled = true;
				};

				this.Context.Device.DeviceLost += delegate(object s, DeviceLostEventArgs ee)
				{
					StopAvi();
					this.RibbonUiEnabled = false;
				};
			} 
			else
			{
				this.RibbonUiEnabled = false;
			}
		}

		private void _cmdRecordingSettings_Click(object sender, EventArgs e)
		{
			// The dialog always receives a fresh RecordingSettings holding the constructor
			// defaults.
			RecordingSettings settings = new RecordingSettings();
			RecordingSettingsDialog dlg = new RecordingSettingsDialog(this, settings);
			dlg.ShowDialog();
		}

		private void _cmdStop_Click(object sender, EventArgs e)
		{
			StopAvi();
		}

		private void _cmdPause_Click(object sender, EventArgs e)
		{
			PauseAvi();
		}

		private void _cmdStart_Click(object sender, EventArgs e)
		{
			StartAvi();
		}

		private void _lstCodecs_SelectedIndexChanged(object sender, EventArgs e)
		{
			SetCodec(_lstCodecs.SelectedItem.ToString());
		}

		/// <summary>
		/// Returns _currentCodec even on failure: if the AviCodec constructor throws, the previous
		/// codec is returned; if LoadCodec or UpdateInfo throws, the new one is. The exception is
		/// swallowed.
		/// </summary>
		public AviWriter.AviCodec SetCodec(string name)
		{
			try
			{
				_currentCodec = new AviWriter.AviCodec(name);
				_cmdCodecProperties.Enabled = _currentCodec.HasDialog;
				
				// Restores any settings saved for this codec by SaveCodec.
				LoadCodec();
				
				UpdateInfo();
			}
			catch
			{
			}

			return _currentCodec;
		}
		
		/// <summary>
		/// While recording, only Stop and Pause stay enabled, so the codec and file cannot change
		/// under an open AviFile.
		/// </summary>
		void UpdateGui()
		{
			_cmdStart.Enabled = !_isRunning;
			_cmdStop.Enabled = _isRunning;
			_cmdPause.Enabled = _isRunning;
			_cmdCodecProperties.Enabled = !_isRunning && _currentCodec != null && _currentCodec.HasDialog;
			_cmdFilename.Enabled = !_isRunning;
			_lstCodecs.Enabled = !_isRunning;
		}
		
		private void _cmdCodecProperties_Click(object sender, EventArgs e)
		{
			ShowCodecDialog(_currentCodec);
		}

		public void ShowCodecDialog(AviWriter.AviCodec codec)
		{
			if(codec != null)
			{
				// The handle is read here and handed to the codec dialog as its owner on a
				// separate thread. SaveCodec then runs on that thread, and only when the dialog
				// returns true.
				IntPtr handle = this.Context.MainForm.Handle;

				//we don't want to block mainform thread so we create a new thread
				this.Context.MainForm.Invoke(new MethodInvoker(delegate()
				{
					Thread t = new Thread(delegate()
					{
						bool result = codec.ShowDialog(handle);
						
						if(result == true)
						{
							SaveCodec();
						}
					});
					t.Start();

				}));
			}

		}

		private void _cmdFilename_Click(object sender, EventArgs e)
		{
			OnSelectFilename(ref _filename);
			UpdateInfo();
		} 
		
		void Device_ImageReady(object sender, ImageReadyEventArgs e)
		{
			if(_isRunning && _isPaused == false)
			{
				try
				{
					// Converts the frame to RGB32, reusing _captureBitmap as its buffer.
					Bitmap input = e.ImageDescriptor.CreateRGB32Bitmap(ref _captureBitmap, true);
					
					//mirror if liveview is not mirrored
					using(Bitmap rgbBitmap =
					      ImageUtil.TransformBitmap(input, 0.0f,
					                                !this.Context.LiveViewVFlip, 
					                                this.Context.LiveViewHFlip))
					{
						//render plugin overlays (such like Snake plugin)
						//on our input image for avi capturing
						foreach(IPlugin plugin in PluginManager.EnabledPlugins)
						{
							// Each overlay is drawn onto the flipped copy, so it appears in the
							// recording.
							if(plugin.HasOverlay)
							{
								plugin.RenderOverlay(rgbBitmap);
							}
						}
						
						//the output image will use the original color format
						//so it can or better should be the same like the input image
						int width = this.Context.Device.VideoFormatCurrent.Width;
						int height = this.Context.Device.VideoFormatCurrent.Height;
						
						// Example: a switch from 640x480 to 1280x960 disposes the old bitmap, and
						// the next check creates a new one at the new size.
						if(_aviBitmap != null)
						{
							if(_aviBitmap.Width != width || _aviBitmap.Height != height)
							{
								_aviBitmap.Dispose();
								_aviBitmap = null;
							}
						}
						if(_aviBitmap == null)
						{
							// Uses the pixel format of the converted input frame.
							_aviBitmap = new Bitmap(width, height, input.PixelFormat);
						}

						using(Graphics g = Graphics.FromImage(_aviBitmap))
						{
							//first we transform to center origin, normally
							//upper left corner is the origin for the whole image
							Matrix mtx = new Matrix(1.0f, 0.0f, 0.0f, -1.0f, 0.0f, 0.0f);
							// Maps (x, y) to (x + width/2, height/2 - y), which puts the origin in
							// the center and makes y point up; width/2 is integer division.
							mtx.Translate(width / 2, height / 2, MatrixOrder.Append);

							//second we add the center transformation to get the zero
							//origin for the image
							Matrix m = new Matrix();
							// Moves the source center to the origin, then negates y.
							m.Translate(-rgbBitmap.Width / 2, -rgbBitmap.Height / 2, MatrixOrder.Append);
							m.Scale(1.0f, -1.0f, MatrixOrder.Append);

							GraphicsPath gp = new GraphicsPath();
							// DrawImage takes these three points as the destinations of the
							// upper-left, upper-right and lower-left corners.
							gp.AddPolygon(new Point[] {
							              	new Point(0, rgbBitmap.Height), 
							              	new Point(rgbBitmap.Width, rgbBitmap.Height), 
							              	new Point(0, 0) });

							gp.Transform(m);
							//applied to the points, not as g.Transform: libgdiplus draws
							//DrawImage(points) under a world transform black or shifted
							gp.Transform(mtx);
							PointF[] destPoints = gp.PathPoints;

							// Traced for a 640x480 source on a 640x480 target: the corners land at
							// (0,480), (640,480) and (0,0), so the image is drawn vertically
							// flipped. A 320x240 source on the same target lands at (160,360),
							// (480,360) and (160,120): flipped, centered and unscaled.
							g.DrawImage(rgbBitmap, destPoints);
							gp.Dispose();
							m.Dispose();
							mtx.Dispose();
						}

						//this image is used by the plugin to capture a frame; a Stop
						//on the UI thread may have ended the file meanwhile
						_aviFile?.AddFrame(_aviBitmap);
					}
				}
				catch(Exception exc)
				{
					// A failing frame is only logged and recording goes on with the next frame.
					Log.WriteException(exc);
				}
			}
		}
		
		//show a dialog to the user so he can decide to stop
		//current avi capture or cancel the change of the property
		
		private void Device_PropertyBeforeChange(object sender, PropertyUpdateEventArgs e)
		{
			//if avi capturing is running and someone change a property we ask
			//the user to stop the avi capture so no frames are corruption
			if(_isRunning == true)
			{
				//we only block some properties
				switch(e.PropertyID)
				{
				// Only these two properties prompt, since the AviFile was created with the
				// format's width and height and the frame rate.
				case PropertyID.VideoFormat:
				case PropertyID.Framerate:
					break;
				default:
					//all other properties can be changed
					return;
				}
				
				Property property = this.Context.Device.Properties.FirstOrDefault(p => p.ID == e.PropertyID);
				
				DialogResult result = 
					MessageBox.Show(this.Context.MainForm,
					                string.Format(Localization.Strings_CaptureIsRunning2, property.Name), 
					                "IC Measure", 
					                MessageBoxButtons.YesNo);
				
				if(result == DialogResult.Yes)
				{
					StopAvi();
				}
				else
				{
					// Cancelling keeps the old property value, so recording continues with an
					// unchanged format.
					e.Cancel = true;
				}
			}
		}

		/// <summary>
		/// Path rule shared with LoadCodec: the codec name with '/' replaced by '_' plus ".dat" in
		/// the program directory. Example: "a/b" gives "a_b.dat".
		/// </summary>
		public void SaveCodec()
		{
			try
			{
				string name = _currentCodec.Name.Replace('/', '_');
				string path = Path.Combine(this.Context.ProgramPath, name + ".dat");
				_currentCodec.Save(path);
			}
			catch
			{
				ShowError(Localization.Strings_FailedToStoreCodec);
			}
		}

		public void LoadCodec()
		{
			try
			{
				string name = _currentCodec.Name.Replace('/', '_');
				string path = Path.Combine(this.Context.ProgramPath, name + ".dat");
				
				// When no saved file exists, the codec keeps its defaults and no error is shown.
				if(File.Exists(path) == true)
				{
					_currentCodec.Load(path);
				}
			}
			catch
			{
				ShowError(Localization.Strings_FailedToLoadCodec);
			}
		}
		
		private void ShowError(string str)
		{
			MessageBox.Show(this.Context.MainForm, 
			                str, "IC Measure 1.0",
			                MessageBoxButtons.OK);
		}
		
		private void UpdateInfo()
		{
			_lblFilename.Text = Localization.Strings_Filename + "\n" + _filename;
			
			if(_lstCodecs.SelectedIndex >= 0)
			{
				_lblCodecName.Text = "Codec:\n" + _lstCodecs.SelectedItem.ToString();
			}
			else
			{
				_lblCodecName.Text = "Codec:\nNo codec selected";
			}
		}
		
		/// <summary>
		/// Write-only: enables or disables the whole plugin tab.
		/// </summary>
		private bool RibbonUiEnabled
		{
			set
			{
				this.Context.SetMenuEnabled(MENU.Tab, value);
			}
		}
		
		private void StartAvi()
		{
			if(_isRunning == true)
				return;
			
			// Asks before overwriting an existing file; answering No leaves recording stopped.
			if(File.Exists(_filename))
			{
				string str = string.Format(
				             Localization.Strings_FileExist, _filename);
				DialogResult result = 
					MessageBox.Show(this.Context.MainForm, str,
					                "IC Measure", MessageBoxButtons.YesNo);

				if(result == DialogResult.No)
				{
					return;
				}
			}
			
			try
			{
				int width = this.Context.Device.VideoFormatCurrent.Width;
				int height = this.Context.Device.VideoFormatCurrent.Height;
				float fps = Convert.ToSingle(this.Context.Device.Framerate);
				
				// Disposes any file left from before so only one writer is open.
				if(_aviFile != null)
				{
					_aviFile.Dispose();
					_aviFile = null;
				}
				
				_aviFile = new AviWriter.AviFile(_filename, _currentCodec, width, height, fps);
				
				// Set only after the AviFile has been created, so Device_ImageReady never sees
				// _isRunning with no file. If creation fails, the flags stay unchanged and an
				// error is shown.
				_isRunning = true;
				UpdateGui();
			}
			catch
			{
				ShowError(Localization.Strings_FailedToStart);
			}

		}
		
		private void StopAvi()
		{
			if(_isRunning == false)
				return;
			
			// Clears the flags before disposing the file so the frame handler stops writing.
			_isRunning = false;
			_isPaused = false;
				
			if(_aviFile != null)
			{
				_aviFile.Dispose();
				_aviFile = null;
			}
			
			UpdateGui();
		}
		
		private void PauseAvi()
		{
			if(_isRunning == false)
				return;
			
			// Toggles; a second Pause resumes, and frames that arrive while paused are dropped
			// rather than queued.
			_isPaused = !_isPaused;
				
			UpdateGui();
		}

		/// <summary>
		/// The ref argument changes only when the user confirms with OK; the dialog result is
		/// returned either way.
		/// </summary>
		public DialogResult OnSelectFilename(ref string filename)
		{
			SaveFileDialog dlg = new SaveFileDialog();

			dlg.DefaultExt = "avi";
			dlg.Filter = "AVI (*.avi)|*.avi";
			dlg.AddExtension = true;
			dlg.InitialDirectory = 
				System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
			dlg.RestoreDirectory = true;
			dlg.Title = Localization.Strings_SelectFile;

			DialogResult result = dlg.ShowDialog();

			if(result == DialogResult.OK)
			{
				filename = dlg.FileName;
			}

			return result;
		}

		#region cleanup
		private void CleanUp()
		{
			if(_aviFile != null)
			{
				_aviFile.Dispose();
				_aviFile = null;
			}
			
			if(_currentCodec != null)
			{
				_currentCodec.Dispose();
				_currentCodec = null;
			}
		}

		#endregion cleanup

		/// <summary>
		/// Replaces the MENU names with localized strings before any menu item is created with
		/// them.
		/// </summary>
		private void InitializeComponent()
		{
			MENU.Tab = Localization.Strings_Tab;
			MENU.Group = Localization.Strings_Group;
			MENU.Codec = Localization.Strings_Codec;
			MENU.Dialog = Localization.Strings_Dialog;
			MENU.Info = Localization.Strings_Info;
			
			_lblFilename = this.Context.AddMenuLabel(MENU.Tab, MENU.Info, "lblFilename");
			_lblCodecName = this.Context.AddMenuLabel(MENU.Tab, MENU.Info, "lblCodecName");
			
			//Codecbuttonlist
			_lstCodecs = this.Context.AddMenuButtonList(MENU.Tab, MENU.Codec, "Codec");
			_lstCodecs.Image = new Bitmap(this.GetType(), "images.codec.png");
			
			IMenuContainer container = this.Context.AddMenuContainer(MENU.Tab, MENU.Info, "infoContainer");
			container.VerticalLayout = true;
			container.CenterAlignmentEnabled = true;
			container.AddItem(_lblFilename);
			container.AddItem(_lblCodecName);
						
			//codec properties button
			_cmdCodecProperties = this.Context.AddMenuButton(MENU.Tab, MENU.Codec, "Properties");
			_cmdCodecProperties.Image = new Bitmap(this.GetType(), "images.Settings.png");
			_cmdCodecProperties.Click += this._cmdCodecProperties_Click;
			
			//filename button
			_cmdFilename = this.Context.AddMenuButton(MENU.Tab, MENU.Codec, "Filename");
			_cmdFilename.Image = new Bitmap(this.GetType(), "images.filename.png");
			_cmdFilename.Click += this._cmdFilename_Click;

			//start button
			_cmdStart = this.Context.AddMenuButton(MENU.Tab, MENU.Group, 
			                                              "Start");
			_cmdStart.Image = new Bitmap(this.GetType(), "images.start.png");
			_cmdStart.Click += this._cmdStart_Click;
			
			//pause button
			_cmdPause = this.Context.AddMenuButton(MENU.Tab, MENU.Group, 
			                                                "Pause");
			_cmdPause.Image = new Bitmap(this.GetType(), "images.pause.png");
			_cmdPause.Click += this._cmdPause_Click;

			//stop button
			_cmdStop = this.Context.AddMenuButton(MENU.Tab, MENU.Group, "Stop");
			_cmdStop.Image = new Bitmap(this.GetType(), "images.stop.png");
			_cmdStop.Click += this._cmdStop_Click;

			//recording settings button
			_cmdRecordingSettings = this.Context.AddMenuButton(MENU.Tab, MENU.Dialog, "Recording Settings");
			_cmdRecordingSettings.Image = new Bitmap(this.GetType(), "images.Settings.png");
			_cmdRecordingSettings.Click += this._cmdRecordingSettings_Click;

			_cmdStop.Enabled = false;
			_cmdPause.Enabled = false;
			_cmdStart.Enabled = true;
			
			//all codec except uncompressed will be offered
			_lstCodecs.Items.AddRange(AviWriter.AviCodec.AvailableCodecs.Skip(3).ToArray());
			
			_lstCodecs.SelectedIndexChanged += this._lstCodecs_SelectedIndexChanged;
			if(_lstCodecs.Items.Count > 0)
			{
				_lstCodecs.SelectedIndex = 0;
			}
			else
			{
				_lstCodecs.Enabled = false;
			}
		}
	}
}
