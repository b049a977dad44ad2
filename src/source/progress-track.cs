/*
 * Draws a dark strip that fills gold when Complete is set, or shows a 160-pixel gold block
 * sweeping rightward while Running. A timer started at construction moves the sweep every 35 ms
 * and is disposed with the control.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

class ProgressTrack : Control {
    public bool Running;
    public bool Complete;
    int phase;
    System.Windows.Forms.Timer animation;
    public ProgressTrack() {
        DoubleBuffered = true;
        animation = new System.Windows.Forms.Timer();
        animation.Interval = 35;
        // Phase wraps at Width + 160 so the block enters and leaves off-edge; for example, Width
        // 200 gives phase 0 to 354 and block x -160 to 194.
        animation.Tick += delegate { phase = (phase + 6) % Math.Max(1, Width + 160); Invalidate(); };
        animation.Start();
    }
    protected override void OnPaint(PaintEventArgs e) {
        e.Graphics.Clear(Color.FromArgb(26, 26, 26));
        using (var brush = new SolidBrush(Color.FromArgb(188, 167, 118))) {
            // Complete wins over Running.
            if (Complete) e.Graphics.FillRectangle(brush, 0, 0, Width, Height);
            else if (Running) e.Graphics.FillRectangle(brush, phase - 160, 0, 160, Height);
        }
    }
    protected override void Dispose(bool disposing) {
        if (disposing) animation.Dispose();
        base.Dispose(disposing);
    }
}
