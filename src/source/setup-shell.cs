/*
 * Shows a fixed-size setup window and, when Install is clicked, unpacks an embedded base64 zip
 * into a fresh temp folder, runs its Install.ps1 through PowerShell, then checks the installed CEP
 * manifest's bundle id and version. The click starts a background task that posts progress back to
 * the UI thread through Report and BeginInvoke. The task ends in Complete on success or in a retry
 * state on failure. A shared working flag blocks a second start and cancels closing while
 * installing. Main either runs the window or, given --preview arguments, saves one screen state as
 * a PNG and exits.
 */
using System;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Forms;

internal partial class IZSetup : Form
{
    /// <summary>
    /// Adds a transparent Segoe UI label straight to the form and returns it, so callers can keep
    /// the label and change its text later, as status and detail do.
    /// </summary>
    private System.Windows.Forms.Label TextAt(string text,int x,int y,int width,int height,float size,Color color,bool bold=false)
    {
        var label=new System.Windows.Forms.Label{Text=text,Location=new Point(x,y),Size=new Size(width,height),ForeColor=color,BackColor=Color.Transparent,Font=new Font("Segoe UI",size,bold?FontStyle.Bold:FontStyle.Regular)};
        Controls.Add(label);return label;
    }
    /// <summary>
    /// Every button is 42 px tall. A primary button has a light fill with dark text and a border
    /// the same colour as the fill; otherwise the fill is dark and the border a lighter grey.
    /// </summary>
    private System.Windows.Forms.Button ButtonAt(string text,int x,int y,int width,bool primary)
    {
        var button=new System.Windows.Forms.Button{Text=text,Location=new Point(x,y),Size=new Size(width,42),FlatStyle=FlatStyle.Flat,BackColor=primary?Color.FromArgb(232,229,218):Color.FromArgb(17,17,17),ForeColor=primary?Color.FromArgb(12,12,12):Color.FromArgb(210,210,210),Font=new Font("Segoe UI",10,FontStyle.Bold),Cursor=Cursors.Hand};
        button.FlatAppearance.BorderColor=primary?Color.FromArgb(232,229,218):Color.FromArgb(55,55,55);Controls.Add(button);return button;
    }
    /// <summary>
    /// Lays out every control at fixed pixel positions inside a 740x510 client area, and
    /// AutoScaleMode.Dpi rescales them on high-DPI screens.
    /// </summary>
    public IZSetup()
{
    Icon=Icon.ExtractAssociatedIcon(Application.ExecutablePath);
    Text="IZ Organize Pro · Setup";ClientSize=new Size(740,510);BackColor=bg;ForeColor=Color.White;
    FormBorderStyle=FormBorderStyle.FixedSingle;MaximizeBox=false;StartPosition=FormStartPosition.CenterScreen;AutoScaleMode=AutoScaleMode.Dpi;
    var brand=new Panel{Location=new Point(32,30),Size=new Size(56,56),BackColor=bg,BorderStyle=BorderStyle.FixedSingle};brand.Controls.Add(new System.Windows.Forms.Label{Text="IZ",Dock=DockStyle.Fill,TextAlign=ContentAlignment.MiddleCenter,Font=new Font("Segoe UI",23,FontStyle.Bold),ForeColor=Color.White});Controls.Add(brand);
    // "Pro" starts at x=313, just after the 208-wide label at x=104 ends (104+208=312), so the two
    // read as one title in two colours.
    TextAt("IZ Organize",104,28,208,40,24,Color.White,true);TextAt("Pro",313,28,85,40,24,gold,true);TextAt("DESKTOP COMPANION + PREMIERE PANEL  /  SETUP "+Version,106,72,500,20,8,muted);
    Controls.Add(new Panel{Location=new Point(32,109),Size=new Size(676,1),BackColor=Color.FromArgb(45,45,45)});TextAt("Less sorting. More editing.",32,134,650,40,21,Color.White,true);TextAt("Project folders, folder watching, and your Premiere workspace.",33,179,650,24,11,muted);
    var scope=new Panel{Location=new Point(32,222),Size=new Size(676,89),BackColor=Color.FromArgb(16,16,16),BorderStyle=BorderStyle.FixedSingle};Controls.Add(scope);
    // In a WinForms label a lone & marks a mnemonic, so "&&" is needed to show one ampersand.
    scope.Controls.Add(new System.Windows.Forms.Label{Text="LITE INCLUDED",Location=new Point(17,12),Size=new Size(290,19),ForeColor=Color.FromArgb(196,196,196),Font=new Font("Segoe UI",8,FontStyle.Bold)});scope.Controls.Add(new System.Windows.Forms.Label{Text="Pro desktop · Watch && import\nOrganization · Free editing tools",Location=new Point(17,37),Size=new Size(319,37),ForeColor=muted,Font=new Font("Segoe UI",9)});
    scope.Controls.Add(new System.Windows.Forms.Label{Text="UNLOCK PRO",Location=new Point(359,12),Size=new Size(295,19),ForeColor=gold,Font=new Font("Segoe UI",8,FontStyle.Bold)});scope.Controls.Add(new System.Windows.Forms.Label{Text="Activate with your lifetime key.\nUp to two computers per license.",Location=new Point(359,37),Size=new Size(298,37),ForeColor=muted,Font=new Font("Segoe UI",9)});
    status=TextAt("Ready to install",33,334,650,25,12,Color.White,true);detail=TextAt("Close Premiere and IZ Organize Desktop before continuing. Installs for your Windows user.",33,367,674,40,9,muted);
    track=new ProgressTrack{Location=new Point(33,414),Size=new Size(674,4)};Controls.Add(track);
    install=ButtonAt("Install IZ Organize",33,441,183,true);close=ButtonAt("Cancel",228,441,110,false);TextAt("CALRIRIA",499,454,209,22,8,muted);
    // While working is true, FormClosing is cancelled, so the window stays open until the
    // background task has reported its result.
    install.Click+=(s,e)=>BeginInstall();close.Click+=(s,e)=>Close();FormClosing+=(s,e)=>{if(working)e.Cancel=true;};
} 

    private void Report(string title, string message)
    {
        // Called from the background task. BeginInvoke queues the text change on the UI thread,
        // and the IsDisposed check skips the update once the form is gone.
        if (IsDisposed) return; BeginInvoke(new Action(() => { status.Text = title; detail.Text = message; }));
    }

    private void BeginInstall()
    {
        if (working) return;
        // Matches exact process names. On a match it returns before setting working, so the
        // Install button stays enabled for another attempt.
        if(Process.GetProcessesByName("Adobe Premiere Pro").Length>0 || Process.GetProcessesByName("IZ Organize Desktop").Length>0){status.Text="Close Premiere and Desktop to continue";detail.Text="Save your project and close Premiere and IZ Organize Desktop, then install again.";return;}
        // working is set before the task starts, so a second click returns at the check above.
        working = true; install.Enabled = false; close.Enabled = false; track.Running=true; status.Text = "Preparing installation…"; detail.Text="Unpacking the plugin files.";
        Task.Factory.StartNew(() =>
        {
            string workDirectory = null;
            try
            {
                // A Guid in "N" format is 32 hex digits with no dashes, so each run gets a folder
                // of its own under the temp path.
                workDirectory = Path.Combine(Path.GetTempPath(), "IZOrganize-Setup-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(workDirectory);
                string zipPath = Path.Combine(workDirectory, "payload.zip");
                File.WriteAllBytes(zipPath, Convert.FromBase64String(Payload));
                string packageDirectory = Path.Combine(workDirectory, "package");
                ZipFile.ExtractToDirectory(zipPath, packageDirectory);
                Report("Installing IZ Organize…", "Copying plugin files and configuring Adobe CEP. Your saved activation stays in place.");
                // Output can only be redirected when UseShellExecute is false. CreateNoWindow
                // keeps the PowerShell console hidden.
                var startInfo = new ProcessStartInfo("powershell.exe", "-NoProfile -NonInteractive -ExecutionPolicy Bypass -File \"" + Path.Combine(packageDirectory, "Install.ps1") + "\"") { UseShellExecute = false, CreateNoWindow = true, RedirectStandardOutput = true, RedirectStandardError = true };
                using (var process = new Process { StartInfo = startInfo })
                {
                    string error = "";
                    // Only a stdout line starting with "Previous version backed up" changes the
                    // UI, and all other stdout is dropped. Every stderr line is appended to error,
                    // which becomes the failure message.
                    process.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.StartsWith("Previous version backed up")) Report("Previous version backed up", "Installing the updated plugin files…"); }; process.ErrorDataReceived += (s, e) => { if (e.Data != null) error += e.Data + Environment.NewLine; };
                    // Asynchronous reads begin only after Start. They keep both pipes drained, so
                    // the script cannot block on a full buffer while WaitForExit waits.
                    process.Start(); process.BeginOutputReadLine(); process.BeginErrorReadLine(); process.WaitForExit();
                    if (process.ExitCode != 0) throw new Exception(String.IsNullOrWhiteSpace(error) ? "Installation did not complete. Please retry." : error);
                }
                // The manifest is read from the roaming AppData CEP extensions folder. Its root
                // element must carry the expected bundle id and a version equal to this setup's
                // Version. A missing file makes Load throw, which ends in the same catch.
                Report("Verifying installation…", "Checking the plugin identity and installed version."); string manifestPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Adobe", "CEP", "extensions", "com.calriria.izorganizepro", "CSXS", "manifest.xml"); var manifest = new System.Xml.XmlDocument(); manifest.Load(manifestPath); if (manifest.DocumentElement.GetAttribute("ExtensionBundleId") != "com.calriria.izorganizepro" || manifest.DocumentElement.GetAttribute("ExtensionBundleVersion") != Version) throw new Exception("Installed plugin verification failed.");
                BeginInvoke(new Action(() => Complete()));
            }
            catch (Exception error)
            {
                // Runs on the UI thread. It clears working, turns the buttons into "Try again" and
                // "Close", and shows the exception text in detail.
                BeginInvoke(new Action(() => { working=false; track.Running=false; status.Text = "Installation needs attention"; detail.Text = error.Message; install.Text = "Try again"; install.Enabled = true; close.Text="Close"; close.Enabled=true; }));
            }
            finally
            {
                if (workDirectory != null)
                {
                    // Deletes only when the full path lies under the temp root and the folder name
                    // has the setup prefix. The separator added to root stops a sibling such as
                    // "Temp2" from matching "Temp". Any delete error is ignored.
                    try { var fullPath = Path.GetFullPath(workDirectory); var root = Path.GetFullPath(Path.GetTempPath()).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar; if (fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase) && Path.GetFileName(fullPath).StartsWith("IZOrganize-Setup-", StringComparison.Ordinal)) Directory.Delete(fullPath, true); } catch {}
                }
            }
        });
    }

    private void Complete()
    {
        // Invalidate makes the track repaint in its completed state right away.
        working = false; track.Running=false; track.Complete=true; track.Invalidate();
        status.Text = "You’re ready to edit."; detail.Text = "Start menu → IZ Organize Desktop.\nPremiere → Window → Extensions → IZ Organize. Activation is kept.";
        // The Install button is hidden and Close turns into a light "Finish" button. Its handler
        // still calls Close, which now succeeds because working is false.
        install.Visible=false; close.Text = "Finish"; close.BackColor=Color.FromArgb(232,229,218); close.ForeColor=Color.Black; close.Enabled=true;
    }

    [STAThread]
    public static void Main(string[] args)
    {
        Application.EnableVisualStyles(); Application.SetCompatibleTextRenderingDefault(false);
        using(var form = new IZSetup())
        {
            // Needs two arguments: a mode and an output PNG path. A first argument that starts
            // with "--preview" but names no known mode renders the ready state.
            if (args.Length>=2 && args[0].StartsWith("--preview"))
            {
                if (args[0]=="--preview-complete") form.Complete();
                if (args[0]=="--preview-progress") { form.status.Text="Installing IZ Organize…"; form.detail.Text="Copying plugin files and configuring Adobe CEP. Your saved activation stays in place."; form.install.Enabled=false; form.close.Enabled=false; form.track.Running=true; }
                // The window is shown fully transparent and left out of the taskbar. DoEvents lets
                // it lay out and paint before DrawToBitmap captures it, and the method returns
                // without a message loop.
                form.ShowInTaskbar=false; form.Opacity=0; form.Show(); Application.DoEvents(); using(var bitmap=new Bitmap(form.Width, form.Height)){form.DrawToBitmap(bitmap,new Rectangle(0,0,bitmap.Width,bitmap.Height));bitmap.Save(args[1],System.Drawing.Imaging.ImageFormat.Png);} return;
            }
            Application.Run(form);
        }
    }
}
