/*
 * Tests Movie on a clip that the static constructor makes once with ffmpeg, opened into the
 * top-left 40×30 of an 80×60 form that each test shows and then closes. Results are read by
 * sampling pixels of the form's BackgroundImage, which Device.Present sets through BeginInvoke, so
 * Until pumps messages while it polls.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using AudioDX;
using Microsoft.DirectX.AudioVideoPlayback;
using Xunit;

public class MovieTests : IDisposable
{
    // Red for a second, then blue for three.
    private const string file = "test.avi";
    private readonly Form form = new Form { ClientSize = new Size(80, 60) };

    public MovieTests()
    {
        form.Show();
    }

    public void Dispose()
    {
        form.Close();
    }

    static MovieTests()
    {
        // -y overwrites a leftover test.avi, and WaitForExit keeps any test from opening the file
        // before ffmpeg has finished writing it.
        Process.Start("ffmpeg", "-v error -y -f lavfi -i color=red:s=64x48:r=10:d=1 -f lavfi -i color=blue:s=64x48:r=10:d=3 -filter_complex concat=n=2 " + file).WaitForExit();
    }

    private Movie Open(string name)
    {
        return new Movie(form.Handle, new Rectangle(0, 0, 40, 30), name);
    }

    // Pumps messages until the condition holds or time is up.
    private bool Until(Func<bool> condition, double seconds = 5)
    {
        for (DateTime end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(20))
        {
            Application.DoEvents();
            if (condition())
                return true;
        }
        return false;
    }

    private bool Shows(Color colour, int x = 20, int y = 15)
    {
        Bitmap shown = (Bitmap)form.BackgroundImage;
        if (shown == null)
            return false;
        Color pixel = shown.GetPixel(x, y);
        // A summed channel difference under 30 tolerates colour shifts from encoding: for example,
        // a decoded red of (250, 2, 3) gives 5 + 2 + 3 = 10 and matches Color.Red.
        return Math.Abs(pixel.R - colour.R) + Math.Abs(pixel.G - colour.G) + Math.Abs(pixel.B - colour.B) < 30;
    }

    [Fact]
    public void OpeningGivesAStoppedVideoOrWarnsOfAMissingFile()
    {
        Assert.Equal(StateFlags.Stopped, Open(file).Video.State);

        int warnings = 0;
        // A Windows Forms timer ticks in whatever message loop is running, including that of a
        // window shown while Open runs, so each window titled "AudioDX Error" is counted and
        // closed.
        System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200, Enabled = true };
        timer.Tick += delegate
        {
            foreach (Form open in Application.OpenForms)
                if (open.Text == "AudioDX Error")
                {
                    warnings++;
                    open.Close();
                    break;
                }
        };
        Assert.Null(Open("missing.avi").Video);
        File.WriteAllText("test.txt", "not a movie");
        Assert.Null(Open("test.txt").Video);
        // IntPtr.Zero is no window's handle; this gives the third of the three expected warnings.
        Assert.Null(new Movie(IntPtr.Zero, form.Bounds, file).Video);
        timer.Dispose();
        Assert.Equal(3, warnings);
    }

    [Fact]
    public void PlayDrawsTheFrameInsideTheBoundsOnly()
    {
        Movie movie = Open(file);
        movie.Play();
        Assert.True(Until(() => Shows(Color.Red)));
        // (60, 45) lies outside the movie's 40×30 bounds and must still show the control colour.
        Assert.True(Shows(SystemColors.Control, 60, 45));
        movie.Disposed();
    }

    [Fact]
    public void PlayAfterPauseResumesWhereItWas()
    {
        Movie movie = Open(file);
        movie.Play();
        Assert.True(Until(() => Shows(Color.Blue)));
        movie.Pause();
        Assert.Equal(StateFlags.Paused, movie.Video.State);
        movie.Play();
        Assert.Equal(StateFlags.Running, movie.Video.State);
        // Blue has already been reached, so red within half a second would mean Play restarted
        // from the first frame instead of resuming.
        Assert.False(Until(() => Shows(Color.Red), 0.5));
        movie.Disposed();
    }

    [Fact]
    public void StopEndsPlaybackAndPlayStartsAgain()
    {
        Movie movie = Open(file);
        movie.Play();
        Assert.True(Until(() => Shows(Color.Blue)));
        movie.Stop();
        Assert.Equal(StateFlags.Stopped, movie.Video.State);
        movie.Play();
        Assert.True(Until(() => Shows(Color.Red)));
        movie.StopWhenReady();
        Assert.Equal(StateFlags.Stopped, movie.Video.State);
        movie.Disposed();
    }

    [Fact]
    public void PlayExternDrawsNothingInTheWindow()
    {
        Movie movie = Open(file);
        movie.PlayExtern();
        Assert.Equal(StateFlags.Running, movie.Video.State);
        // Half a second with no BackgroundImage shows that nothing was drawn into the window while
        // the video runs.
        Assert.False(Until(() => form.BackgroundImage != null, 0.5));
        movie.StopExtern();
        Assert.Equal(StateFlags.Stopped, movie.Video.State);
    }

    [Fact]
    public void DisposedStopsTheVideo()
    {
        Movie movie = Open(file);
        movie.Play();
        movie.Disposed();
        Assert.Equal(StateFlags.Stopped, movie.Video.State);
    }
}
