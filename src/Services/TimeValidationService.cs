/*
 * Detects a system clock that has been set back, by comparing the current UTC time with the last
 * time confirmed by an online time server. ValidateTimeAsync loads settings through
 * SettingsService and queries the server at most once every 12 hours. A successful query saves the
 * server time and the check moment back to settings. Between queries, or when the request fails,
 * it compares locally and throws TimeManipulationException. ValidateTime is a synchronous,
 * network-free variant that returns a result tuple instead of throwing, and also checks the trial
 * start timestamp.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using SimplePunchTimeTracker.Models;

namespace SimplePunchTimeTracker.Services
{
    public class TimeValidationService : IDisposable
    {
        private readonly SettingsService _settingsService;
        /// <summary>
        /// Owned by this instance and released in Dispose, with a 5-second timeout so a slow server
        /// counts as a failed query.
        /// </summary>
        private readonly HttpClient _httpClient;
        private bool _disposed;
        private readonly string _timeServerUrl = "https://reference-host.example/time.php";

        public TimeValidationService(SettingsService settingsService)
        {
            _settingsService = settingsService;
            _httpClient = new HttpClient();
            _httpClient.Timeout = TimeSpan.FromSeconds(5);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _httpClient.Dispose();
                }
                _disposed = true;
            }
        }

        /// <summary>
        /// Only the online path refreshes LastOnlineTimeCheck, so when the server stays
        /// unreachable, every call repeats the request. A clock rollback can surface here as a
        /// TimeManipulationException.
        /// </summary>
        public async Task ValidateTimeAsync()
        {
            try
            {
                var settings = _settingsService.LoadSettings();
                if (settings == null) return;

                // 如果距離上次獲取在線時間不到 12 小時，直接進行本地時間比較
                if (settings.LastOnlineTimeCheck.HasValue)
                {
                    // For example, a check saved 11 hours ago skips the network entirely, while
                    // one saved 13 hours ago triggers a new request.
                    var timeSinceLastCheck = DateTime.UtcNow - settings.LastOnlineTimeCheck.Value;
                    if (timeSinceLastCheck.TotalHours < 12)
                    {
                        ValidateAgainstLastSavedTime(settings);
                        return;
                    }
                }

                // 嘗試從在線時間伺服器獲取時間
                DateTime? onlineTime = await GetOnlineTimeAsync();
                if (onlineTime.HasValue)
                {
                    // 更新最後檢查時間
                    settings.LastOnlineTimeCheck = DateTime.UtcNow;
                    // The stored server time becomes the baseline that later local checks compare
                    // against.
                    settings.LastVerifiedTime = onlineTime.Value;
                    _settingsService.SaveSettings(settings);
                }
                else
                {
                    // 網路不可用或請求失敗，使用本地驗證
                    ValidateAgainstLastSavedTime(settings);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"Time validation error: {ex.Message}");
                // Settings are loaded again because the failure may have come from loading or
                // saving. A rollback found here is not caught again and reaches the caller.
                ValidateAgainstLastSavedTime(_settingsService.LoadSettings());
            }
        }

        private void ValidateAgainstLastSavedTime(AppSettings settings)
        {
            // With no verified baseline yet, nothing can be compared, so the check passes.
            if (settings?.LastVerifiedTime == null) return;

            // 允許 24 小時的時間誤差
            var now = DateTime.UtcNow;
            // Allows 24 hours of drift. If the baseline is T, a clock reading of T minus 23 hours
            // passes and T minus 25 hours throws.
            if (now < settings.LastVerifiedTime.Value.AddHours(-24))
            {
                throw new TimeManipulationException(
                    "Time manipulation detected. Your computer's clock appears to be set incorrectly.\n\n" +
                    "Please set your computer's date and time correctly to continue using the application."
                );
            }
        }

        private async Task<DateTime?> GetOnlineTimeAsync()
        {
            try
            {
                // 發送GET請求到時間服務器
                var response = await _httpClient.GetStringAsync(_timeServerUrl);
                // The trimmed response must be a date string that TryParse accepts. Any other body
                // yields null, just like a network error or timeout.
                if (DateTime.TryParse(response.Trim(), out var serverTime))
                {
                    return serverTime;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"Online time check failed: {ex.Message}");
            }
            return null;
        }

        /// <summary>
        /// Performs no network call and returns a (valid, message) pair. Callers can therefore show
        /// the message rather than handle an exception.
        /// </summary>
        public (bool isValid, string? error) ValidateTime()
        {
            try
            {
                var settings = _settingsService.LoadSettings();
                // Missing settings and any unexpected error both count as valid, so the check
                // fails open.
                if (settings == null) return (true, null);

                // 如果激活了許可證，不進行任何時間檢查
                if (!string.IsNullOrEmpty(settings.LicenseKey))
                {
                    return (true, null);
                }

                // 獲取當前UTC時間
                var now = DateTime.UtcNow;

                // 如果有上次驗證時間，比較最新時間
                if (settings.LastVerifiedTime.HasValue)
                {
                    // 如果當前時間比上次驗證時間早超過 24 小時，認為系統時間被修改
                    if (now < settings.LastVerifiedTime.Value.AddHours(-24))
                    {
                        return (
                            false,
                            "Time manipulation detected. Your computer's clock appears to be set incorrectly.\n\n" +
                            "Please set your computer's date and time correctly to continue using the application."
                        );
                    }
                }

                // 如果存在試用信息，進行額外檢查
                if (settings.TrialInfo?.FirstRunTimestamp != null)
                {
                    // Applies the same 24-hour tolerance to the trial's first-run time, so a clock
                    // set back before the trial began is also rejected.
                    if (now < settings.TrialInfo.FirstRunTimestamp.AddHours(-24))
                    {
                        return (
                            false,
                            "Time manipulation detected. Your computer's clock appears to be set incorrectly.\n\n" +
                            "Please set your computer's date and time correctly to continue using the application."
                        );
                    }
                }

                return (true, null);
            }
            catch (TimeManipulationException tmEx)
            {
                return (false, tmEx.Message);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"Time validation error: {ex.Message}");
                return (true, null);
            }
        }

        public class TimeManipulationException : Exception
        {
            public TimeManipulationException(string message) : base(message) { }
        }
    }
}
