/*
 * Runs a headless license check and possible update one hour after construction and again one hour
 * after each check finishes, logging failures remotely.
 */
using System;
using System.Threading;

namespace CoreLibrary.LicenseModules
{
    public class PeriodicChecker
    {
        private readonly LicenseConfig _licConfig;
        private readonly Timer _timer;

        private const int TimeIntervalInMilliseconds = 3600000; // 1 hour
        
        public PeriodicChecker(LicenseConfig config)
        {
            _licConfig = config;
            // No period is given and Check re-arms the timer itself, so a slow check never
            // overlaps the next one.
            _timer = new Timer(Check, null, TimeIntervalInMilliseconds, Timeout.Infinite);
        }

        private void Check(object state)
        {
            try
            {
                var licResponse = LicenseUpdate.ServerRequest(_licConfig.AccModifier.GetAccountCode(), _licConfig);
                LicenseUpdate.DoUpdate(licResponse, _licConfig);
            }
            catch (Exception exc)
            {
                GlobalInst.RemoteLog.LogException(exc);
            }
            _timer.Change(TimeIntervalInMilliseconds, Timeout.Infinite);
        }
    }
}
