namespace BriteFen
{
    /// <summary>
    /// The full-screen calibration window; SelsatiaDevice only keeps a reference to it.
    /// </summary>
    public class FullScreen : System.Windows.Forms.Form
    {
    }
}
