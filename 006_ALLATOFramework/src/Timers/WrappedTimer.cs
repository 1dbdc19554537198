/*
 * Exposes a System.Timers.Timer through ITimer, forwarding every property, the Elapsed event and
 * each lifecycle call to the single timer built in the constructor.
 */
using System.Timers;
using Timer = System.Timers.Timer;

namespace ALLATO.Framework.Timers {
   public class WrappedTimer : ITimer {
      // Properties
      public bool AutoReset {
         get => m_timer.AutoReset;
         set {
            m_timer.AutoReset = value;
         }
      }

      public bool Enabled {
         get => m_timer.Enabled;
         set {
            m_timer.Enabled = value;
         }
      }

      public double Interval {
         get => m_timer.Interval;
         set {
            m_timer.Interval = value;
         }
      }

      /// <summary>
      /// Implemented explicitly, so Elapsed is reachable only through an ITimer reference; handlers
      /// attach directly to the inner timer, which raises them on thread-pool threads.
      /// </summary>
      event ElapsedEventHandler ITimer.Elapsed {
         add {
            m_timer.Elapsed += value;
         }

         remove {
            m_timer.Elapsed -= value;
         }
      }

      // Ctor
      public WrappedTimer( double argInterval ) {
         // A timer built this way starts disabled, so Elapsed fires only after Start is called or
         // Enabled is set.
         m_timer = new Timer( argInterval );
      }

      // Public Methods

      public void BeginInit() {
         m_timer.BeginInit();
      }

      public void EndInit() {
         m_timer.EndInit();
      }

      public void Start() {
         m_timer.Start();
      }

      public void Stop() {
         m_timer.Stop();
      }

      public void Close() {
         m_timer.Close();
      }

      private readonly Timer m_timer;
   }
}
