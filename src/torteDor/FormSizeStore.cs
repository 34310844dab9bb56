/*
 * Remembers a form's last size and maximized flag in the current user's registry, under a subkey
 * named after form.Name. Attach restores the saved values at once and hooks FormClosed so that
 * Save writes them back when the form closes. Both steps swallow every exception, so a missing or
 * unreadable key leaves the form's own size in place.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;

namespace torteDor
{
    /// <summary>
    /// Persists main form size and maximized state to HKCU registry
    /// under HKCU\Software\eFakturace\torteDor\{FormName}.
    /// </summary>
    internal static class FormSizeStore
    {
        /// <summary>
        /// form.Name is appended to this path, so two forms with the same Name share one stored
        /// size.
        /// </summary>
        const string RegRoot = @"Software\eFakturace\torteDor\";

        public static void Attach(Form form)
        {
            Restore(form);
            form.FormClosed += (s, e) => Save((Form)s);
        }

        static void Restore(Form form)
        {
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(RegRoot + form.Name))
                {
                    if (key == null) return;
                    int w = Convert.ToInt32(key.GetValue("Width", 0));
                    int h = Convert.ToInt32(key.GetValue("Height", 0));
                    bool maximized = Convert.ToInt32(key.GetValue("Maximized", 0)) == 1;

                    // A missing Width or Height reads as 0 and skips resizing. Otherwise the size
                    // is raised to MinimumSize and capped at the working area of the screen under
                    // the cursor. For example, a saved 3000x500 with a minimum of 800x600 on a
                    // 1920x1040 area becomes 1920x600.
                    if (w > 0 && h > 0)
                    {
                        var workArea = Screen.FromPoint(Cursor.Position).WorkingArea;
                        w = Math.Min(Math.Max(w, form.MinimumSize.Width), workArea.Width);
                        h = Math.Min(Math.Max(h, form.MinimumSize.Height), workArea.Height);
                        form.Size = new System.Drawing.Size(w, h);
                    }

                    if (maximized)
                        form.WindowState = FormWindowState.Maximized;
                }
            }
            catch { }
        }

        static void Save(Form form)
        {
            try
            {
                // When maximized, save the pre-maximize bounds
                var sz = form.WindowState == FormWindowState.Normal
                    ? form.Size
                    : form.RestoreBounds.Size;

                using (var key = Registry.CurrentUser.CreateSubKey(RegRoot + form.Name))
                {
                    if (key == null) return;
                    key.SetValue("Width",     sz.Width,  RegistryValueKind.DWord);
                    key.SetValue("Height",    sz.Height, RegistryValueKind.DWord);
                    // The flag is stored apart from the size, so a maximized form reopens
                    // maximized while keeping its stored normal size for when it is restored.
                    key.SetValue("Maximized", form.WindowState == FormWindowState.Maximized ? 1 : 0, RegistryValueKind.DWord);
                }
            }
            catch { }
        }
    }
}
