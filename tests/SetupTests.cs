/*
 * Drives the setup window directly: each test points XDG_CONFIG_HOME at its own temporary folder,
 * opens the form, finds controls by visible text and pumps Application.DoEvents so clicks and
 * background progress take effect. Tests cover the opening state, preview images, install and
 * backup on reinstall, refusal while named processes run, and failure reporting.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Xunit;

// The setup window as the program opens it, under Xvfb, with powershell.exe (stubs/) and pwsh on PATH; each test has its own ApplicationData.
public class SetupTests
{
    /// <summary>
    /// xUnit builds a new SetupTests object for each test, so each test gets a fresh, unique
    /// folder.
    /// </summary>
    string config = Path.Combine(Path.GetTempPath(), "iz-test-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// The variable is set before the form is constructed, and one DoEvents call lets the shown
    /// window process its pending messages.
    /// </summary>
    IZSetup Open() { Directory.CreateDirectory(config); Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config); var form = new IZSetup(); form.Show(); Application.DoEvents(); return form; }
    /// <summary>
    /// Searches depth-first by exact Text and returns the first match, or null if no control
    /// matches.
    /// </summary>
    static Control Find(Control parent, string text) { foreach (Control c in parent.Controls) { if (c.Text == text) return c; var inner = Find(c, text); if (inner != null) return inner; } return null; }
    // Clicks Install and pumps the window until its other button is enabled again (finished or failed); returns the status.
    static string Install(IZSetup form, Action whileRunning = null)
    {
        // Both controls are captured by their starting text, and these references stay valid after
        // the texts change during installing.
        Control status = Find(form, "Ready to install"), other = Find(form, "Cancel");
        ((Button)Find(form, "Install IZ Organize")).PerformClick(); whileRunning?.Invoke();
        // Loops while other is disabled, polling every 20 ms; if it is still enabled right after
        // the click the loop ends at once, and after 90 seconds it returns the current status.
        for (var clock = Stopwatch.StartNew(); !other.Enabled && clock.Elapsed < TimeSpan.FromSeconds(90); System.Threading.Thread.Sleep(20)) Application.DoEvents();
        return status.Text;
    }
    string Extensions => Path.Combine(config, "Adobe", "CEP", "extensions");
    string Manifest => Path.Combine(Extensions, "com.calriria.izorganizepro", "CSXS", "manifest.xml");

    [Fact]
    public void OpensReadyAndCancelCloses()
    {
        var form = Open();
        Assert.NotNull(Find(form, "Ready to install"));
        Assert.True(Find(form, "Install IZ Organize").Enabled);
        ((Button)Find(form, "Cancel")).PerformClick(); Application.DoEvents();
        Assert.False(form.Visible);
    }

    [Theory, InlineData("--preview"), InlineData("--preview-progress"), InlineData("--preview-complete")]
    public void PreviewSavesTheWindow(string mode)
    {
        var png = Path.Combine(Path.GetTempPath(), "iz-preview-" + Guid.NewGuid().ToString("N") + ".png");
        IZSetup.Main(new[] { mode, png });
        using (var image = Image.FromFile(png)) using (var form = new IZSetup()) Assert.Equal(form.Size, image.Size);
    }

    [Fact]
    public void InstallsThenBacksUpOnReinstall()
    {
        var form = Open();
        // Closing the form mid-install must leave it visible.
        Assert.Equal("You’re ready to edit.", Install(form, () => { form.Close(); Assert.True(form.Visible); }));
        Assert.Contains("ExtensionBundleVersion=\"1.9.9\"", File.ReadAllText(Manifest));
        ((Button)Find(form, "Finish")).PerformClick(); Application.DoEvents(); Assert.False(form.Visible);
        Assert.Equal("You’re ready to edit.", Install(Open()));
        // The second form uses the same folder, so exactly one backup appears beside extensions,
        // and the manifest is present again.
        Assert.Single(Directory.GetDirectories(Path.GetDirectoryName(Extensions), "IZOrganize-backup-*"));
        Assert.True(File.Exists(Manifest));
    }

    [Theory, InlineData("Adobe Premiere Pro"), InlineData("IZ Organize Desktop")]
    public void RefusesWhilePremiereOrDesktopRuns(string name)
    {
        // A renamed copy of /bin/sleep gives a process with that name that runs for 60 seconds.
        var copy = Path.Combine(Path.GetTempPath(), "iz-" + Guid.NewGuid().ToString("N"), name); Directory.CreateDirectory(Path.GetDirectoryName(copy)); File.Copy("/bin/sleep", copy);
        using (var running = Process.Start(copy, "60"))
        try
        {
            var form = Open(); ((Button)Find(form, "Install IZ Organize")).PerformClick(); Application.DoEvents();
            Assert.NotNull(Find(form, "Close Premiere and Desktop to continue"));
            Assert.False(Directory.Exists(Extensions));
        }
        finally { running.Kill(); }
    }

    [Fact]
    public void ShowsTheReasonWhenInstallFails()
    {
        // A file written at config/Adobe occupies the path the install needs as a folder, so the
        // install fails.
        var form = Open(); File.WriteAllText(Path.Combine(config, "Adobe"), "not a folder");
        // Found before installing, since the failure replaces this text.
        var detail = Find(form, "Close Premiere and IZ Organize Desktop before continuing. Installs for your Windows user.");
        Assert.Equal("Installation needs attention", Install(form));
        Assert.StartsWith("IZ Organize could not be installed", detail.Text);
        Assert.True(Find(form, "Try again").Enabled); Assert.True(Find(form, "Close").Enabled);
    }
}
