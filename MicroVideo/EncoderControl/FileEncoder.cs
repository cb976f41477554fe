/*
 * Converts one source file to MP4 in two stages and reports the outcome through events. Start runs
 * EncodeThread on a new thread, where Expression Encoder writes a WMV into a temp folder. When
 * that job completes, ffmpeg converts the WMV into an MP4 beside the source. Both stages write
 * their progress into the file's Percentage, and a Canceling state seen during the first stage
 * stops it. Events from EncodeThread are raised on that worker thread.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Expression.Encoder;
using Microsoft.Expression.Encoder.Profiles;
using System.Drawing;
using MicroVideo.EncoderControl;
using Lanvorio.Ffmpeg;

namespace MicroVideo.EncoderControl
{
    public class FileEncoder
    {        
        private UserFile _file;
        private Thread thread;
        /// <summary>
        /// Holds only the file name at first; once the job is configured it becomes the full temp
        /// path that ffmpeg reads.
        /// </summary>
        private string _tempWmvFile;

        /// <summary>
        /// Full path of the MP4 written beside the source. It is set inside EncodeThread before
        /// encoding starts.
        /// </summary>
        public string OutFile;

        public event EventHandler EncoderFinished;
        public event EventHandler EncoderCanceled;
        public event EventHandler EncoderProcessingStarted;
        public event EventHandler<EncoderErrorOccurredEventArgs> EncoderErrorOccurred;
                

        private void OnEncoderFinished()
        {
            if (EncoderFinished != null) EncoderFinished(this, null);
        }

        private void OnEncoderCanceled()
        {
            if (EncoderCanceled != null) EncoderCanceled(this, null);
        }

        private void OnEncoderProcessingStarted()
        {
            if (EncoderProcessingStarted != null) EncoderProcessingStarted(this, null);
        }

        private void OnEncoderErrorOccurred(EncoderErrorOccurredEventArgs e)
        {
            if (EncoderErrorOccurred != null) EncoderErrorOccurred(this, e);
        }

        public FileEncoder(UserFile file)
        {
            _file = file;
        }

        /// <summary>
        /// The files in dir named as OutFile names them for a source named baseName plus an
        /// extension: baseName alone or followed by "_size", with the given extension ("*" for
        /// any). Example: lesson1 and "mp4" give lesson1.mp4 and lesson1_720p.mp4, but not
        /// lesson10.mp4.
        /// </summary>
        public static string[] GetOutFiles(string dir, string baseName, string extension)
        {
            // Escaping keeps dots or brackets in baseName literal, and a "*" extension becomes one
            // or more non-dot characters. The directory filter is coarse, and the regex keeps only
            // exact matches.
            Regex outName = new Regex("^" + Regex.Escape(baseName) + @"(_\d+p)?\." + Regex.Escape(extension).Replace(@"\*", "[^.]+") + "$", RegexOptions.IgnoreCase);
            return Array.FindAll(Directory.GetFiles(dir, baseName + "*." + extension), f => outName.IsMatch(Path.GetFileName(f)));
        }
        
        private void EncodeThread()
        {
            MediaItem mediaItem;
            try
            {
                // A file that Expression Encoder cannot read ends here with an error event, and no
                // job is created.
                mediaItem = new MediaItem(_file.FullFileName);
            }
            catch (InvalidMediaFileException ex)
            {
                OnEncoderErrorOccurred(new EncoderErrorOccurredEventArgs(ex.Message));
                return;
            }
            
            using (var job = new Job() )
            {                
                try
                {
                    string videoSize = "";
                    Size mediaSize = mediaItem.OriginalVideoSize;

                    WindowsMediaOutputFormat format = new WindowsMediaOutputFormat();
                    // With no size requested, the preset follows the source's resolution. Example:
                    // 1920x1080 gives 1080p, 1600x900 gives 720p, and 1280x700 gives no suffix
                    // because its height is under 720.
                    if (string.IsNullOrEmpty(_file.EncoderMediaSize))
                    {                        
                        if (mediaSize.Width >= 1920 && mediaSize.Height >= 1080)
                        {
                            videoSize = "1080p";
                            mediaItem.ApplyPreset(Presets.VC1Xbox360HD1080p);
                        }
                        else if (mediaSize.Width >= 1280 && mediaSize.Height >= 720)
                        {
                            videoSize = "720p";
                            mediaItem.ApplyPreset(Presets.VC1Xbox360HD720p);
                        }
                        else
                        {
                            videoSize = "";
                            mediaItem.ApplyPreset(Presets.VC1512kDSLVBR);
                        }
                    }
                    else
                    {
                        // Requested sizes compare case-insensitively; an unknown label gets the
                        // 256k preset and no suffix in the name.
                        if (_file.EncoderMediaSize.ToLower() == "320p")
                        {
                            videoSize = "320p";
                            mediaItem.ApplyPreset(Presets.VC1256kDSLVBR);
                        }
                        else if (_file.EncoderMediaSize.ToLower() == "480p")
                        {
                            videoSize = "480p";                            
                            mediaItem.ApplyPreset(Presets.VC1512kDSLVBR);
                        }
                        else if (_file.EncoderMediaSize.ToLower() == "720p")
                        {
                            videoSize = "720p";
                            mediaItem.ApplyPreset(Presets.VC1HD720pVBR);
                        }
                        else if (_file.EncoderMediaSize.ToLower() == "1080p")
                        {
                            videoSize = "1080p";
                            mediaItem.ApplyPreset(Presets.VC1HD1080pVBR);
                        }
                        else 
                        {
                            videoSize = "";
                            mediaItem.ApplyPreset(Presets.VC1256kDSLVBR);
                        }
                    }
                    // Letterbox keeps the aspect ratio when the preset's frame size differs from
                    // the source's.
                    mediaItem.VideoResizeMode = VideoResizeMode.Letterbox;

                    // Example: clip.avi at 720p gives clip_720p.wmv. A name with no dot leaves i
                    // at -1; the Substring that builds OutFile then throws into the catch below,
                    // so the file ends with an error event.
                    int i = _file.FileName.LastIndexOf('.');
                    if (i> 0)
                        _tempWmvFile = _file.FileName.Substring(0, i) + (String.IsNullOrEmpty(videoSize) ? "" : "_" + videoSize) + ".wmv";

                    string tempDir = Path.Combine(Path.GetTempPath(), "Doc");
                    if (!Directory.Exists(tempDir))
                    {
                        Directory.CreateDirectory(tempDir);
                    }

                    // Files older than one hour by creation time are removed, and a file that
                    // cannot be deleted just stays. Example: a file created 61 minutes ago is
                    // deleted, one created 59 minutes ago is kept.
                    foreach (string file in Directory.GetFiles(tempDir, "*"))
                    {
                        if (File.GetCreationTime(file).AddHours(1).Ticks < DateTime.Now.Ticks)
                        {
                            try
                            {
                                File.Delete(file);
                            }
                            catch { }
                        }
                    }

                    job.MediaItems.Add(mediaItem);                                                          // Add The Media To The Job  
                    job.OutputDirectory = tempDir;                                                // Set The Output Directory  
                    job.CreateSubfolder = false;                                                            // Do Not Create A Subfolder For Each Encode  
                    job.DefaultMediaOutputFileName = _tempWmvFile;             
                    job.EncodeProgress += job_EncodeProgress;                                              // Assign The Progress Event  
                    job.EncodeCompleted += job_EncodeCompleted;
                    // Rebuilt as a full path because ffmpeg reads it later as its input, outside
                    // the job.
                    _tempWmvFile = Path.Combine(job.OutputDirectory, job.DefaultMediaOutputFileName);

                    // Uses the same base name and suffix as the WMV, so GetOutFiles can find it
                    // again for deletion.
                    OutFile = _file.FileName.Substring(0, i) + (String.IsNullOrEmpty(videoSize) ? "" : "_" + videoSize) + ".mp4";
                    OutFile = Path.Combine(_file.FileDirectory, OutFile);

                    // Blocks this worker thread while the WMV is encoded; anything it throws
                    // reaches the catch below.
                    job.Encode();

                  
                }
                catch (Exception ex)
                {
                    OnEncoderErrorOccurred(new EncoderErrorOccurredEventArgs(ex.Message));
                }
            }
        }


        void job_EncodeProgress(object sender, EncodeProgressEventArgs e)
        {
            
            // Cancellation is checked on each progress report: once the file's State is Canceling,
            // setting e.Cancel stops the job.
            if (_file.State == Utility.FileStates.Canceling)
            {
                e.Cancel = true;
                OnEncoderCanceled();
                return;
            }
            _file.Percentage = (int)e.Progress;
        }

        void job_EncodeCompleted(object sender, EncodeCompletedEventArgs e)
        {
            // A canceled job raises EncoderCanceled and skips the ffmpeg stage.
            if (e.Cancel)
            {
                OnEncoderCanceled();
            }
            else
            {
                // ffmpeg's -y overwrites an existing MP4 of the same name; the temp WMV is
                // converted to OutFile with AAC audio and H.264 video.
                FfmpegBase mp4Video = new FfmpegBase()
                {
                    FfmpegPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ffmpeg\\ffmpeg.exe"),
                    CmdArguments = string.Format("-y -i \"{0}\"  -c:a aac -vcodec libx264 -qscale 4 \"{1}\"", _tempWmvFile, OutFile)
                };
                
                mp4Video.CompletePercentChanged -= mp4Video_CompletePercentChanged;
                mp4Video.Exited -= mp4Video_Exited;

                mp4Video.CompletePercentChanged += mp4Video_CompletePercentChanged;
                mp4Video.Exited += mp4Video_Exited;
                mp4Video.Start();
            }

        }

        private void mp4Video_Exited(object sender, ExitedEventArgs e)
        {
            // A failed ffmpeg run is reported as a cancel, not through EncoderErrorOccurred, so no
            // error message reaches subscribers.
            if (e.HasError)
            {
                OnEncoderCanceled();
            }
            else
            {
                OnEncoderFinished();
            }
        }

        private void mp4Video_CompletePercentChanged(object sender, CompletePercentChangedEventArgs e)
        {
            _file.Percentage = e.Percent;
        }
        
        public void Start()
        {
            // A blank path fails on the caller's thread, before any thread is created.
            if (string.IsNullOrWhiteSpace(_file.FullFileName))
            {
                OnEncoderErrorOccurred(new EncoderErrorOccurredEventArgs("文件不存在!"));
                return;
            }
            thread = new Thread(EncodeThread);
            thread.Start();
        }

        public void Stop()
        {
            // Raises EncoderCanceled first, then blocks the caller until EncodeThread returns.
            // Start must have been called, since thread is set only there.
            this.OnEncoderCanceled();
            thread.Join();
        }
    }
}
