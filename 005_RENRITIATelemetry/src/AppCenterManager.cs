/*
 * Wraps App Center startup and crash reporting behind IAppCenterManager. Initialize turns App
 * Center, Analytics and Crashes off, starts the SDK with both services, sets the user id and then
 * turns all three back on. The private helpers swallow exceptions, so failures while starting or
 * toggling never reach the caller. TrackError passes an exception straight to Crashes.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using RENRITIA.Core.Interfaces.ITelemetry;

namespace RENRITIA.Telemetry
{
    public class AppCenterManager : IAppCenterManager
    {
        public async Task Initialize(string secret, string userId)
        {
            // Telemetry stays disabled until the user id is assigned, which is why these four
            // calls run in this order.
            await SetEnabledAsync(false);
            await Start(secret);
            AppCenter.SetUserId(userId);
            await SetEnabledAsync(true);
        }

        /// <summary>
        /// Runs AppCenter.Start on a task-pool thread and ignores any throw. It returns whatever
        /// IsEnabledAsync reports, which Initialize discards.
        /// </summary>
        private async Task<bool> Start(string secret)
        {
            try
            {
                await Task.Factory.StartNew(() =>
                {
                    AppCenter.Start(
                        secret,
                        typeof(Analytics),
                        typeof(Crashes)
                    );
                    AppCenter.LogLevel = LogLevel.Verbose;
                });
            }
            catch (Exception)
            {
            }

            return await IsEnabledAsync();
        }

        private async Task<bool> IsEnabledAsync()
        {
            try
            {
                return await AppCenter.IsEnabledAsync();
            }
            catch (Exception)
            {
            }

            // Reached only when the query throws, so an error reads as disabled.
            return false;
        }

        private async Task SetEnabledAsync(bool enabled)
        {
            try
            {
                await AppCenter.SetEnabledAsync(enabled);
                await Analytics.SetEnabledAsync(enabled);
                await Crashes.SetEnabledAsync(enabled);
            }
            catch (Exception)
            {
            }
        }

        public void TrackError(Exception exception)
        {
            Crashes.TrackError(exception);
        }
    }
}
