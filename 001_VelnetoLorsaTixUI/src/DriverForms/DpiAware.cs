/*
 * Opts the process into system DPI awareness and scales pixel sizes, bitmaps and form auto-scaling
 * when the screen is not at 96 DPI. Configure runs first: unless OsCfg.ForceNoDpiAware() returns
 * true, it calls SetProcessDpiAwareness on Windows 6.2 or later and sets the enabled flag. Every
 * public helper then calls Init, which on its first call only measures the DPI of the given
 * control and stores one scale factor per axis, relative to 96. From then on ScaleX, ScaleY, Scale
 * and ConvertImage multiply by those factors. Configure must run before the first helper call,
 * because Init latches its result and never reads the enabled flag again.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Linq;
using Velneto.LorsaTix.OS;
using Velneto.LorsaTix.OS.Logging;

namespace Velneto.LorsaTix.UI.DriverForms
{
  [ComVisible(true)]
  public static class DpiAware
  {
    /// <summary>
    /// Set only by Configure, and only when the awareness call did not throw; Init reads it once.
    /// </summary>
    private static bool ms_blEnabled = false;
    /// <summary>
    /// Latched true by the first Init, after which ms_blHiRes and the scale factors stay fixed for
    /// the life of the process.
    /// </summary>
    private static bool ms_blInit = false;
    private static bool ms_blHiRes = false;
    /// <summary>
    /// Ratio of measured DPI to 96, e.g. 144 DPI gives 1.5; it stays 1.0 for an axis at exactly 96.
    /// </summary>
    private static float ms_fScaleX = 1.0f;
    private static float ms_fScaleY = 1.0f;
    /// <summary>
    /// Parallel lists: the name at index i maps to the bitmap at index i; entries are never
    /// removed, and callers share the cached bitmaps.
    /// </summary>
    private static List<String> ms_strImageNames =
      new List<String>();
    private static List<System.Drawing.Bitmap> ms_strImageBitmaps =
      new List<System.Drawing.Bitmap>();

    private enum PROCESS_DPI_AWARENESS
    {
      Process_DPI_Unaware = 0,
      Process_System_DPI_Aware = 1,
      Process_Per_Monitor_DPI_Aware = 2
    }

    [DllImport("SHCore.dll", SetLastError = true)]
    private static extern bool SetProcessDpiAwareness(
      PROCESS_DPI_AWARENESS awareness);

    // configure for dpi awareness and set up enable flag
    public static void Configure()
    {
      // for now, don't bother unless you are on Windows 8 or greater
      // since we are using newer calls
      if (OsCfg.ForceNoDpiAware())
        return;

      // Version check passes 6.2 and above (e.g. 6.2 or 10.0) and skips 6.1 and older.
      if (Environment.OSVersion.ToString().Contains("Microsoft Windows"))
      {
        if (Environment.OSVersion.Version.Major > 6 ||
          (Environment.OSVersion.Version.Major == 6 &&
          Environment.OSVersion.Version.Minor >= 2))
        {
          // If the DLL or entry point cannot be loaded the exception is logged, ms_blEnabled stays
          // false and all helpers return sizes unscaled.
          try
          {
            OsLog.WriteDebugMessage("Setting DPI awareness", 0);
            SetProcessDpiAwareness(
              PROCESS_DPI_AWARENESS.Process_System_DPI_Aware);
            ms_blEnabled = true;
          }
          catch (Exception ex)
          {
            OsLog.WriteMessage("Unable to call SetProcessDpiAwareness: "
              + ex.Message, 0);
          }
        }
      }
    }

    // helper functions
    public static bool IsHiRes(System.Windows.Forms.Control a_control)
    {
      Init(a_control);
      return ms_blHiRes;
    }

    /// <summary>
    /// Returns true (skip) when there is no affected control, the control has no name, or the
    /// changed property is anything other than "Bounds".
    /// </summary>
    public static bool SkipOnLayout(System.Windows.Forms.LayoutEventArgs a_layoutevenargs)
    {
      // ignore non-named controls or if we are parent only
      if (a_layoutevenargs.AffectedControl == null ||
        String.IsNullOrEmpty(a_layoutevenargs.AffectedControl.Name) ||
        a_layoutevenargs.AffectedProperty != "Bounds")
        return true;

      return false;
    }

    public static int ScaleX(int a_iX, System.Windows.Forms.Control a_control)
    {
      Init(a_control);

      if (!ms_blHiRes)
        return a_iX;

      // The cast truncates: 25 at a factor of 1.25 gives 31.25, returned as 31.
      return (int)(a_iX * ms_fScaleX);
    }

    public static int ScaleY(int a_iY, System.Windows.Forms.Control a_control,
      int a_iMax = int.MaxValue)
    {
      Init(a_control);

      if (!ms_blHiRes)
        return a_iY;

      // a_iMax caps the scaled value only in hi-res mode, e.g. 20 at 1.5 gives 30, and with a_iMax
      // 25 returns 25.
      int iY = (int)(a_iY * ms_fScaleY);

      if (iY > a_iMax)
        iY = a_iMax;

      return iY;
    }

    public static System.Drawing.Size Scale(System.Drawing.Size a_size, System.Windows.Forms.Control a_control)
    {
      Init(a_control);

      if (!ms_blHiRes)
        return a_size;

      // Height goes through ScaleY with no cap.
      return new System.Drawing.Size(ScaleX(a_size.Width, a_control),
        ScaleY(a_size.Height, a_control, int.MaxValue));
    }

    public static System.Drawing.Image ConvertImage(
      System.Drawing.Image a_image, System.Windows.Forms.Control a_control,
      String a_strUniqueName)
    {
      Init(a_control);

      if (a_image == null || !ms_blHiRes)
        return a_image;

      // see if we have processed this image already
      if (!String.IsNullOrEmpty(a_strUniqueName))
      {
        int iIndex = ms_strImageNames.IndexOf(a_strUniqueName);
        // A name already in the cache returns the stored bitmap even if a different image is
        // passed, so names must be unique per image.
        if (iIndex >= 0)
          return ms_strImageBitmaps[iIndex];
      }

      // resize the image based upon the ratio
      int iWidth = ScaleX(a_image.Width, a_control);
      // e.g. a 16x16 image at a factor of 1.5 becomes a 24x24 bitmap.
      int iHeight = ScaleY(a_image.Height, a_control);

      // create a resized bitmap and return it
      System.Drawing.Bitmap bitmap =
        new System.Drawing.Bitmap(iWidth, iHeight);
      using (System.Drawing.Graphics graphics =
        System.Drawing.Graphics.FromImage(bitmap))
      {
        graphics.InterpolationMode =
          System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
        graphics.DrawImage(a_image, new System.Drawing.Rectangle(0, 0, iWidth, iHeight));
      }

      // add this to our map if we have not used it already
      if (!String.IsNullOrEmpty(a_strUniqueName))
      {
        // Images with no name are not cached, so each call returns a new bitmap.
        ms_strImageNames.Add(a_strUniqueName);
        ms_strImageBitmaps.Add(bitmap);
      }

      return bitmap;
    }

    public static void UpdateForm(DriverFormBase a_form)
    {
      Init(a_form);

      // Only forms left at AutoScaleMode.Inherit are switched to font scaling with a 6x13 base;
      // forms with any other mode are left alone.
      if (ms_blHiRes && a_form.AutoScaleMode == System.Windows.Forms.AutoScaleMode.Inherit)
      {
        a_form.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        a_form.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      }
    }

    /// <summary>
    /// The control is used only for its graphics on the first call; later calls ignore it.
    /// </summary>
    private static void Init(System.Windows.Forms.Control control)
    {
      // only call once
      if (ms_blInit)
        return;

      ms_blInit = true;
      // With scaling not enabled, hi-res stays false permanently, even if Configure runs later.
      ms_blHiRes = false;

      if (!ms_blEnabled)
        return;

      using (System.Drawing.Graphics g = control.CreateGraphics())
      {
        if (g != null)
        {
          // Each axis is tested on its own, so one axis can scale while the other keeps its factor
          // of 1.0.
          if (g.DpiX != 96.0F)
          {
            ms_fScaleX = g.DpiX / 96.0F;
            ms_blHiRes = true;
          }

          if (g.DpiY != 96.0F)
          {
            ms_fScaleY = g.DpiY / 96.0F;
            ms_blHiRes = true;
          }
        }
      }
    }
  }
}
