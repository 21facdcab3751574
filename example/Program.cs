// Example: plays the movie named by its argument; keys as in the README.
using System;
using System.Drawing;
using System.Windows.Forms;
using AudioDX;

static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        Form form = new Form { ClientSize = new Size(320, 240) };
        Movie movie = null;
        form.Shown += delegate
        {
            // Created once the form is shown, so form.Handle refers to a created window; with no
            // command-line argument, args[0] throws here.
            movie = new Movie(form.Handle, form.ClientRectangle, args[0]);
            movie.Play();
        };
        form.KeyDown += delegate(object sender, KeyEventArgs e)
        {
            // E and X call PlayExtern and StopExtern, which in the tests run the video without
            // drawing anything into this window.
            switch (e.KeyCode)
            {
                case Keys.P: movie.Play(); break;
                case Keys.Space: movie.Pause(); break;
                case Keys.S: movie.Stop(); break;
                case Keys.W: movie.StopWhenReady(); break;
                case Keys.E: movie.PlayExtern(); break;
                case Keys.X: movie.StopExtern(); break;
            }
        };
        // Disposed is called as a method of Movie; the tests expect it to leave the video Stopped.
        form.FormClosed += delegate { movie.Disposed(); };
        Application.Run(form);
    }
}
