/*
 * Runs a Windows service that pulls additions, updates and cancellations from Sage and applies
 * them to CRM, once at start and then on a repeating timer. OnStart loads settings, runs one sync,
 * then arms a timer whose handler repeats the sync. The shared static timer and the _bHalted flag
 * let pause and stop block further runs. Each run reloads the settings, so an interval change
 * takes effect without restarting the service.
 */
using System.Data;
using System.Configuration.Install;
using System.ServiceProcess;
using System.Timers;
using Microsoft.CRM.Finance.Helper;
using Microsoft.CRM.Finance.SageL50;
using System;
using System.Linq;

namespace MSCRMSageL50Adapter
{
    public partial class MSCRMSageL50Adapter : ServiceBase
    {
        /// <summary>
        /// Static so that the static Elapsed handler can stop, retune and restart it.
        /// </summary>
        private static Timer _tTimer;

        /// <summary>
        /// Set by stop and pause, cleared by continue; the handler checks it so that an Elapsed
        /// event already raised when the timer was stopped does no work.
        /// </summary>
        public static bool _bHalted = false;
        /// <summary>
        /// Milliseconds; the start value is replaced from settings before the timer is first armed.
        /// </summary>
        private static int INTERVAL = 60000;

        public MSCRMSageL50Adapter()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            CRMIntegrationSettings.GetSettings();
            CrmUtility.WriteToLog("Sage -> Microsoft CRM Processing started...");

            // A failed first sync is only logged, so the timer is still created below.
            try
            {
                //retrieve additions, updates and cancellations from sage
                DataSet ds = SageData.Retrieve();

                //update CRM with additions, updates and cancellations
                CRMProcessor.UpdateCRM(ds);

                CrmUtility.WriteToLog("Successfully Completed CRM Sage Integration");
            }
            catch (Exception exception)
            {
                CrmUtility.WriteToLog("CRMSageIntegration failed at method: ProcessCRMSageIntegration with exception: " + exception.Message);
                if (exception.InnerException != null)
                {
                    CrmUtility.WriteToEventLog(string.Format("\r\nInner Exception: {0} \r\nMessage: {1}", exception.InnerException.GetType(), exception.InnerException.Message));
                }
            }
            CrmUtility.WriteToLog("Interval is " + CRMIntegrationSettings.Interval.ToString() + " minutes");
            // Settings hold minutes: 5 minutes gives 5 * 1000 * 60 = 300000 ms.
            INTERVAL = CRMIntegrationSettings.Interval * 1000 * 60;
            CrmUtility.WriteToLog("Interval is " + INTERVAL.ToString() + " ms");
            //create the integration timer
            _tTimer = new Timer();
            _tTimer.Elapsed += new ElapsedEventHandler(ProcessCRMSageIntegration);
            _tTimer.Interval = INTERVAL;
            _tTimer.Enabled = true;
            _tTimer.Start();
        }

        protected override void OnStop()
        {
            CrmUtility.WriteToLog("Sage -> Microsoft CRM Processing Stopped...");

            _bHalted = true;

            _tTimer.Stop();
        }

        protected override void OnPause()
        {
            CrmUtility.WriteToLog("Sage -> Microsoft CRM Processing paaused...");

            _bHalted = true;

            _tTimer.Stop();
        }

        protected override void OnContinue()
        {
            CrmUtility.WriteToLog("Sage -> Microsoft CRM Processing Continued...");

            _bHalted = false;

            _tTimer.Start();
        }

        /// <summary>
        /// Runs on each timer tick and reports failures to the log rather than letting them escape.
        /// </summary>
        private static void ProcessCRMSageIntegration(object source, ElapsedEventArgs args)
        {
            CrmUtility.WriteToLog("ProcessCRMSageIntegration");

            try
            {
                if (_bHalted)
                {
                    // No restart here, so the timer stays stopped until OnContinue starts it.
                    return;
                }

                // Stopped for the length of the sync so a slow run cannot overlap the next tick.
                _tTimer.Stop();

                CRMIntegrationSettings.GetSettings();

                // Settings are re-read each tick; the interval is only reassigned when the minutes
                // value has changed.
                INTERVAL = CRMIntegrationSettings.Interval * 1000 * 60;
                if (INTERVAL != _tTimer.Interval)
                {
                    CrmUtility.WriteToLog("Interval is " + CRMIntegrationSettings.Interval.ToString() + " minutes");
                    _tTimer.Interval = INTERVAL;
                }
                //retrieve additions, updates and cancellations from sage
                DataSet ds = SageData.Retrieve();

                //update CRM with additions, updates and cancellations
                CRMProcessor.UpdateCRM(ds);

                CrmUtility.WriteToLog("Successfully Completed CRM Sage Integration");
                // Restarting after the work means the next run comes one full interval after this
                // one finishes.
                _tTimer.Start();
            }
            catch (Exception exception)
            {
                CrmUtility.WriteToLog("CRMSageIntegration failed at method: ProcessCRMSageIntegration with exception: " + exception.Message);
                if (exception.InnerException != null)
                {
                    CrmUtility.WriteToEventLog(string.Format("\r\nInner Exception: {0} \r\nMessage: {1}", exception.InnerException.GetType(), exception.InnerException.Message));
                }
                // Restarted on failure as well, so one bad run does not end the schedule.
                _tTimer.Start();
            }
        }
    }
}
