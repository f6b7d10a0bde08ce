/*
 * Handles employee punches identified by PIN, with each operation first checking the application's
 * license status through its own SettingsService. ValidateAndPunchAsync finds the active employee
 * and their newest punch, enforces strict alternation of In and Out, then saves the new record
 * through DatabaseService. GetLastPunchStatusAsync reads the same newest punch, and the CanPunch
 * helpers derive a yes or no from it. Manual punches skip the PIN lookup and the alternation
 * rules. Outcomes are returned as PunchResult values, and exceptions are caught and turned into
 * error results.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SimplePunchTimeTracker.Models;

namespace SimplePunchTimeTracker.Services
{
    /// <summary>
    /// Carries either a user-facing error or a successful punch. IsLicenseError lets callers tell
    /// license failures apart from ordinary ones.
    /// </summary>
    public class PunchResult
    {
        public bool IsSuccess { get; set; }
        public string Message { get; set; }
        public DateTime? PunchTime { get; set; }
        public PunchType? PunchType { get; set; }
        public bool IsLicenseError { get; set; }

        /// <summary>
        /// PunchTime and PunchType stay null on errors.
        /// </summary>
        public static PunchResult Error(string message, bool isLicenseError = false)
        {
            return new PunchResult
            {
                IsSuccess = false,
                Message = message,
                IsLicenseError = isLicenseError
            };
        }

        public static PunchResult Successful(DateTime punchTime, PunchType punchType, string message = "")
        {
            return new PunchResult
            {
                IsSuccess = true,
                Message = message,
                PunchTime = punchTime,
                PunchType = punchType,
                IsLicenseError = false
            };
        }
    }

    public class PunchService
    {
        private readonly TimeService _timeService;
        private readonly SettingsService _settingsService;
        private readonly DatabaseService _databaseService;

        public PunchService(DatabaseService databaseService, TimeService timeService)
        {
            _databaseService = databaseService;
            _timeService = timeService;
            // This SettingsService is created here rather than passed in, so license checks use a
            // separate instance from any the caller holds.
            _settingsService = new SettingsService();
        }

        /// <summary>
        /// Returns null when licensed, which callers treat as permission to continue. The second
        /// value of the status tuple is discarded.
        /// </summary>
        private PunchResult ValidateLicense()
        {
            var (isLicensed, _) = _settingsService.CheckApplicationStatus();
            if (!isLicensed)
            {
                return PunchResult.Error("Your license has expired. Please contact administrator.", true);
            }
            return null;
        }

        /// <summary>
        /// Runs the license check, the PIN lookup, the alternation check and the save in that
        /// order, returning at the first failure.
        /// </summary>
        public async Task<PunchResult> ValidateAndPunchAsync(string pin, PunchType requestedPunchType)
        {
            try
            {
                var licenseValidation = ValidateLicense();
                if (licenseValidation != null) return licenseValidation;

                using var context = _databaseService.GetContext();
                
                // Only an active employee whose Pin matches counts; an inactive employee gets the
                // same message as a wrong PIN.
                var employee = await context.Employees
                    .FirstOrDefaultAsync(e => e.Pin == pin && e.IsActive);

                if (employee == null)
                {
                    return PunchResult.Error("Invalid PIN or inactive employee.", false);
                }

                // The newest punch by PunchTime decides the employee's current state.
                var lastPunch = await context.PunchRecords
                    .Where(p => p.EmployeeId == employee.Id)
                    .OrderByDescending(p => p.PunchTime)
                    .FirstOrDefaultAsync();

                // With no history, the first punch must be In.
                if (lastPunch == null && requestedPunchType == PunchType.Out)
                {
                    return PunchResult.Error($"Hi {employee.Name}, you need to punch in first.", false);
                }

                // Together these checks force In and Out to alternate. Example: after an In,
                // another In is refused, while an Out is accepted.
                if (lastPunch != null)
                {
                    if (lastPunch.PunchType == PunchType.In && requestedPunchType == PunchType.In)
                    {
                        return PunchResult.Error(
                            $"Hi {employee.Name}, you are already punched in. Please punch out first.", false);
                    }

                    if (lastPunch.PunchType == PunchType.Out && requestedPunchType == PunchType.Out)
                    {
                        return PunchResult.Error(
                            $"Hi {employee.Name}, you are already punched out. Please punch in first.", false);
                    }
                }

                // The saved record keeps this exact local time, while the result and message use
                // the value returned by RoundTime.
                var currentTime = DateTime.Now;
                var roundedTime = _timeService.RoundTime(currentTime);

                var newPunch = new PunchRecord
                {
                    EmployeeId = employee.Id,
                    PunchTime = currentTime,
                    PunchType = requestedPunchType,
                    IsModifiedByAdmin = false
                };

                bool success = await _databaseService.AddPunchRecordAsync(newPunch);
                if (!success)
                {
                    return PunchResult.Error("Failed to save punch record. Please try again.", false);
                }

                string greeting = requestedPunchType == PunchType.In ? "Welcome" : "Goodbye";
                string actionText = requestedPunchType == PunchType.In ? "punched in" : "punched out";
                var message = $"{greeting} {employee.Name}! You have successfully {actionText} at {_timeService.FormatTimeForDisplay(roundedTime)}.";

                return PunchResult.Successful(roundedTime, requestedPunchType, message);
            }
            catch (UnauthorizedAccessException ex)
            {
                return PunchResult.Error(ex.Message, true);
            }
            catch (Exception)
            {
                return PunchResult.Error("An error occurred while processing the punch. Please try again.", false);
            }
        }

        /// <summary>
        /// Reads without change tracking, since nothing is modified.
        /// </summary>
        public async Task<PunchResult> GetLastPunchStatusAsync(string pin)
        {
            try
            {
                var licenseValidation = ValidateLicense();
                if (licenseValidation != null) return licenseValidation;

                using var context = _databaseService.GetContext();
                
                var employee = await context.Employees
                    .AsNoTracking()
                    .FirstOrDefaultAsync(e => e.Pin == pin && e.IsActive);

                if (employee == null)
                {
                    return PunchResult.Error("Invalid PIN or inactive employee.", false);
                }

                var lastPunch = await context.PunchRecords
                    .AsNoTracking()
                    .Where(p => p.EmployeeId == employee.Id)
                    .OrderByDescending(p => p.PunchTime)
                    .FirstOrDefaultAsync();

                // An employee with no punches is reported as punched out at the current time, so
                // CanPunchInAsync returns true for them.
                if (lastPunch == null)
                {
                    return PunchResult.Successful(DateTime.Now, PunchType.Out, "No previous punch found.");
                }

                return PunchResult.Successful(lastPunch.PunchTime, lastPunch.PunchType, "");
            }
            catch (UnauthorizedAccessException ex)
            {
                return PunchResult.Error(ex.Message, true);
            }
            catch (Exception)
            {
                return PunchResult.Error("Error retrieving punch status.", false);
            }
        }

        /// <summary>
        /// Any error, such as a wrong PIN or a failed license check, yields false.
        /// </summary>
        public async Task<bool> CanPunchInAsync(string pin)
        {
            var status = await GetLastPunchStatusAsync(pin);
            return status.IsSuccess && status.PunchType == PunchType.Out;
        }

        /// <summary>
        /// Any error yields false, and so does an employee with no punches, who is reported as Out.
        /// </summary>
        public async Task<bool> CanPunchOutAsync(string pin)
        {
            var status = await GetLastPunchStatusAsync(pin);
            return status.IsSuccess && status.PunchType == PunchType.In;
        }

        /// <summary>
        /// Saves the given record as is, with no employee lookup and no alternation check, so
        /// consistency with existing punches rests with the caller.
        /// </summary>
        public async Task<PunchResult> AddManualPunchAsync(PunchRecord record)
        {
            try
            {
                var licenseValidation = ValidateLicense();
                if (licenseValidation != null) return licenseValidation;

                bool success = await _databaseService.AddPunchRecordAsync(record);
                if (!success)
                {
                    return PunchResult.Error("Failed to save manual punch record.", false);
                }

                return PunchResult.Successful(
                    record.PunchTime,
                    record.PunchType,
                    "Manual punch record added successfully.");
            }
            catch (UnauthorizedAccessException ex)
            {
                return PunchResult.Error(ex.Message, true);
            }
            catch (Exception)
            {
                return PunchResult.Error("An error occurred while adding manual punch record.", false);
            }
        }
    }
}
