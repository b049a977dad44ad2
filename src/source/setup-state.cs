/*
 * Declares the setup form's version string, three colours, status and detail labels, progress
 * track, two buttons and working flag.
 */
using System.Drawing;

internal partial class IZSetup : System.Windows.Forms.Form
{
    private const string Version = "1.9.9";
    private static readonly Color bg = Color.FromArgb(10, 10, 10), gold = Color.FromArgb(188, 167, 118), muted = Color.FromArgb(140, 140, 140);
    private System.Windows.Forms.Label status, detail; private ProgressTrack track; private System.Windows.Forms.Button install, close; private bool working;
}
