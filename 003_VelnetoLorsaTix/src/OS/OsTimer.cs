/*
 * Runs a repeating callback at a fixed interval and picks the timer class by platform. Windows and
 * Linux get a Windows Forms timer, macOS gets a System.Timers.Timer, and other systems get no
 * timer, only a log entry. Both timer events are forwarded to the one stored OsTimer.EventHandler.
 * The static Stop releases whichever timer exists and clears the caller's reference.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Velneto.LorsaTix.OS.Logging;
namespace Velneto.LorsaTix.OS
{
    /// <summary>
    /// This is really just a worker class, designed to encapsulate MONO's timer function(s), without having to use multiple #ifdef checks.
    /// </summary>

    [ComVisibleAttribute(true)]

    public class OsTimer
    {
        /// <summary>
        /// The sender passed to the callback is the underlying timer object, not the OsTimer.
        /// </summary>
        public delegate void EventHandler(object sender);

        private OsTimer.EventHandler m_eventhandler;

        private System.Timers.Timer m_timerSystem;

        private System.Windows.Forms.Timer m_timerWinForms;

        public OsTimer(double interval, OsTimer.EventHandler e)
    {
        if ((OsCfg.IsWindows() || OsCfg.IsLinux()))
        {
            //Use System.Windows.Forms.Timer for Windows & Linux platforms.
            if (m_timerWinForms != null)
            {
                m_timerWinForms.Stop();
                m_timerWinForms.Dispose();
                m_timerWinForms = null;
            }
            
            // The handler is stored before the timer starts, so the first Tick already finds it
            // set.
            m_eventhandler = e;

            // The Forms timer's Tick is delivered through the creating thread's message loop, so
            // it fires only while that thread pumps messages.
            this.m_timerWinForms = new System.Windows.Forms.Timer();
            // The interval is in milliseconds and is truncated to int, so 250.9 becomes 250.
            m_timerWinForms.Interval = ((int)(interval));
            
            this.m_timerWinForms.Tick += new System.EventHandler(m_timerWinForms_Tick);
            m_timerWinForms.Start();
        }
        else if (OsCfg.IsMacOsX())
        {
            //Use System.Timers.Timer for MacOSX platforms.
            if (m_timerWinForms != null)
            {
                m_timerSystem.Stop();
                m_timerSystem.Close();   
                m_timerSystem.Dispose();
                m_timerSystem = null;
            }

            m_eventhandler = e;
            // System.Timers.Timer raises Elapsed on a thread-pool thread by default, so on macOS
            // the callback can run off the creating thread.
            m_timerSystem = new System.Timers.Timer(interval);

            m_timerSystem.Elapsed += new System.Timers.ElapsedEventHandler(m_timerSystem_Elapsed);
            m_timerSystem.Start();
        }
        else 
        {
            OsLog.WriteMessage("Unsupported OS...");
        }
    }
        
    private void m_timerWinForms_Tick(object sender, EventArgs e)
    {
        m_eventhandler(sender);
    }

    private void m_timerSystem_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
        m_eventhandler(sender);
    }

    /// <summary>
    /// Checks both timer fields, so one call works on any platform and on a timer that was never
    /// created. Nulling the ref leaves the caller with no handle to the disposed timer.
    /// </summary>
    public static void Stop(ref OsTimer timer)
    {
        if (timer != null)
        {
            if (timer.m_timerWinForms != null)
            {
                timer.m_timerWinForms.Stop();
                timer.m_timerWinForms.Dispose();
                timer.m_timerWinForms = null;
            }

            if (timer.m_timerSystem != null)
            {
                timer.m_timerSystem.Stop();
                timer.m_timerSystem.Close();
                timer.m_timerSystem.Dispose();
                timer.m_timerSystem = null;
            }
            timer = null;
        }
        }
    }
}
