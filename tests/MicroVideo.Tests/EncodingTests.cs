/*
 * Runs the encoder pipeline end to end with a real ffmpeg. Each test queues UserFile entries for
 * its own clips in a FileCollection and starts EncoderFiles. It then pumps with Media.PumpUntil
 * until the entry reports completion, and checks its state, its outputs and the raised events. The
 * last test drives FfmpegBase directly and blocks on a ManualResetEvent that its Exited handler
 * sets.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using Lanvorio.Ffmpeg;
using MicroVideo.EncoderControl;
using Xunit;

namespace MicroVideo.Tests
{
    public class EncodingTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test writes into its own GUID-named
        /// folder. This keeps output names such as lesson_320p.mp4 from clashing between tests.
        /// </summary>
        private readonly string dir = Path.Combine(TestEnvironment.Root, Guid.NewGuid().ToString("N"));

        public EncodingTests()
        {
            Directory.CreateDirectory(dir);
            // Every test needs the ffmpeg binary, so checking here fails each test at once when it
            // is missing.
            Assert.True(File.Exists(Media.FfmpegPath));
        }

        private static UserFile Pending(string file)
        {
            return new UserFile()
            {
                FileName = Path.GetFileName(file),
                FileDirectory = Path.GetDirectoryName(file),
                FullFileName = file,
                IsEncoder = true,
                IsSelect = true,
                State = Utility.FileStates.Pending,
                UIDispatcher = Dispatcher.CurrentDispatcher
            };
        }

        [Fact]
        public void PendingFileIsEncodedToMp4()
        {
            UserFile file = Pending(Media.Clip(dir, "lesson.avi", 2));
            // The size string shows up in the output name: lesson.avi at 320p becomes
            // lesson_320p.mp4.
            FileCollection files = new FileCollection() { EncoderMediaSize = "320p" };
            bool allFinished = false;
            files.AllFilesFinished += (s, e) => allFinished = true;
            files.Add(file);

            files.EncoderFiles();
            Media.PumpUntil(() => file.IsCompleted, 120);

            Assert.Equal(Utility.FileStates.Finished, file.State);
            MediaFile mp4 = Assert.Single(file.MediaFiles);
            Assert.Equal("lesson_320p.mp4", mp4.FileName);
            Assert.True(new FileInfo(Path.Combine(dir, "lesson_320p.mp4")).Length > 0);
            // A successful encode deselects the entry, counts it once in TotalEncoderFiles and
            // raises AllFilesFinished.
            Assert.False(file.IsSelect);
            Assert.Equal(1, files.TotalEncoderFiles);
            Assert.True(allFinished);
        }

        [Fact]
        public void FileThatIsNotMediaEndsInError()
        {
            // The file holds plain text, so ffmpeg cannot decode it. The error must name the file
            // and reach both the entry and the ErrorOccurred event.
            string notMedia = Path.Combine(dir, "notes.xesc");
            File.WriteAllText(notMedia, "not a recording");
            UserFile file = Pending(notMedia);
            // An entry not marked IsEncoder still gets an encoder of its own.
            file.IsEncoder = false;
            FileCollection files = new FileCollection();
            string error = null;
            files.ErrorOccurred += (s, e) => error = e.ErrorMessage;
            files.Add(file);

            files.EncoderFiles();
            Media.PumpUntil(() => file.IsCompleted, 60);

            Assert.Equal(Utility.FileStates.Error, file.State);
            Assert.Contains("notes.xesc", file.ErrorMessage);
            Assert.Equal(file.ErrorMessage, error);
            Assert.Empty(file.MediaFiles);
        }

        [Fact]
        public void CancellingAnEncodeEndsCanceled()
        {
            // A long clip at 1080p is still encoding when the test sees the Encoding state.
            // Waiting for that state makes the cancel hit a running encode.
            UserFile file = Pending(Media.Clip(dir, "long.avi", 120));
            FileCollection files = new FileCollection() { EncoderMediaSize = "1080p" };
            files.Add(file);

            files.EncoderFiles();
            Media.PumpUntil(() => file.State == Utility.FileStates.Encoding, 30);
            file.CancelEncoder();
            Media.PumpUntil(() => file.IsCompleted, 120);

            Assert.Equal(Utility.FileStates.Canceled, file.State);
            Assert.Empty(file.MediaFiles);
            // A cancelled encode leaves no output file and no MediaFiles entry.
            Assert.False(File.Exists(Path.Combine(dir, "long_1080p.mp4")));
        }

        [Fact]
        public void ClearingTheListWhileEncodingFreesItsSlot()
        {
            UserFile running = Pending(Media.Clip(dir, "long.avi", 120));
            FileCollection files = new FileCollection() { EncoderMediaSize = "1080p" };
            files.Add(running);
            files.EncoderFiles();
            Media.PumpUntil(() => running.State == Utility.FileStates.Encoding, 30);

            // 刷新 clears the list while the file encodes; the next file must still get the slot.
            files.Clear();
            UserFile next = Pending(Media.Clip(dir, "next.avi", 1));
            files.Add(next);
            files.EncoderFiles();
            Media.PumpUntil(() => next.IsCompleted, 120);
            // The first file is cancelled only after the next one finishes. So the next file got
            // the slot while the cleared entry was still encoding, and the cancel also stops that
            // long ffmpeg run before the test ends.
            running.CancelEncoder();
            Media.PumpUntil(() => running.IsCompleted, 120);

            Assert.Equal(Utility.FileStates.Finished, next.State);
        }

        [Fact]
        public void FfmpegReportsErrorsWithItsMessage()
        {
            // The input file does not exist, so ffmpeg exits with an error whose message names the
            // missing path.
            FfmpegBase ffmpeg = new FfmpegBase()
            {
                FfmpegPath = Media.FfmpegPath,
                CmdArguments = string.Format("-i \"{0}\" \"{1}\"", Path.Combine(dir, "missing.avi"), Path.Combine(dir, "out.mp4")),
                TargetFile = Path.Combine(dir, "out.mp4")
            };
            ExitedEventArgs exited = null;
            ManualResetEvent done = new ManualResetEvent(false);
            ffmpeg.Exited += (s, e) => { exited = e; done.Set(); };

            ffmpeg.Start();

            // The wait is bounded at 30000 ms; the Exited handler stores the arguments before it
            // sets the event.
            Assert.True(done.WaitOne(30000));
            Assert.True(exited.HasError);
            Assert.Contains("missing.avi", exited.Message);
            Assert.Equal(Path.Combine(dir, "out.mp4"), exited.TargetFile);
        }
    }
}
