/*
 * Stores employees and their punch records in a local SQLite database, and puts a license check in
 * front of each write. ApplicationDbContext points every new context at a database file in the
 * user's application-data folder. It links punch records to employees with cascading delete and
 * seeds one admin employee. DatabaseService applies migrations once when it is constructed, then
 * opens a short-lived context for each call. Its write methods first ask SettingsService for the
 * application status, let license and admin-deletion exceptions escape, and turn any other failure
 * into a false result.
 */
using System;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SimplePunchTimeTracker.Models;
using System.IO;

namespace SimplePunchTimeTracker.Services
{
    public class ApplicationDbContext : DbContext
    {
        public DbSet<Employee> Employees { get; set; }
        public DbSet<PunchRecord> PunchRecords { get; set; }

        /// <summary>
        /// Runs for each new context, because every context here is built with the parameterless
        /// constructor. The folder is created first because SQLite can create the database file but
        /// not a missing directory.
        /// </summary>
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            string appDataFolder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "SimplePunchTimeTracker");

            if (!Directory.Exists(appDataFolder))
                Directory.CreateDirectory(appDataFolder);

            string dbPath = Path.Combine(appDataFolder, "TimeTracker.db");
            optionsBuilder.UseSqlite($"Data Source={dbPath}");
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);

            // Deleting an employee through EF also deletes that employee's punch records, with
            // PunchRecord.EmployeeId as the foreign key. The seed below uses fixed values,
            // including Id 1 and a constant creation time, because EF compares seed data between
            // migrations and a changing value would produce a new migration every time.
            modelBuilder.Entity<Employee>()
                .HasMany(e => e.PunchRecords)
                .WithOne(p => p.Employee)
                .HasForeignKey(p => p.EmployeeId)
                .OnDelete(DeleteBehavior.Cascade);

            // Create default admin user
            modelBuilder.Entity<Employee>().HasData(
                new Employee
                {
                    Id = 1,
                    Name = "Admin",
                    Pin = "1234",
                    HourlySalary = null,
                    IsActive = true,
                    IsAdmin = true,
                    CreatedDate = new DateTime(2025, 01, 01, 00, 00, 00, DateTimeKind.Utc)
                }
            );
        }
    }

    public class DatabaseService
    {
        /// <summary>
        /// Used only for the application-status check that runs before writes.
        /// </summary>
        private readonly SettingsService _settingsService;

        /// <summary>
        /// Applying migrations in the constructor means every instance touches the database file
        /// before any method runs. A failure surfaces here as the wrapping exception thrown by
        /// InitializeDatabase.
        /// </summary>
        public DatabaseService()
        {
            _settingsService = new SettingsService();
            using (var context = new ApplicationDbContext())
            {
                InitializeDatabase(context);
            }
        }

        /// <summary>
        /// Each call returns a new context that the caller must dispose. The methods below wrap it
        /// in using, so no tracked entities survive from one call to the next.
        /// </summary>
        public ApplicationDbContext GetContext()
        {
            return new ApplicationDbContext();
        }

        private void InitializeDatabase(ApplicationDbContext context)
        {
            // Migrate applies any pending migrations and creates the database, including the
            // seeded admin row, when the file is new. The original error is kept as the
            // InnerException of the wrapper.
            try
            {
                // Creates the database if it doesn't exist
                context.Database.Migrate();
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to initialize database", ex);
            }
        }

        /// <summary>
        /// Throws UnauthorizedAccessException with the status message when the check fails. The
        /// callers' catch blocks rethrow that type, so it reaches their caller instead of becoming
        /// false. Callers do not read the true result.
        /// </summary>
        private bool ValidateLicenseStatus()
        {
            var (isValid, message) = _settingsService.CheckApplicationStatus();
            if (!isValid)
            {
                throw new UnauthorizedAccessException(message);
            }
            return true;
        }

        /// <summary>
        /// Database failures come back as false; only a failed license check escapes as an
        /// exception.
        /// </summary>
        public async Task<bool> AddEmployeeAsync(Employee employee)
        {
            try
            {
                ValidateLicenseStatus();
                using (var context = GetContext())
                {
                    context.Employees.Add(employee);
                    await context.SaveChangesAsync();
                    return true;
                }
            }
            catch (UnauthorizedAccessException)
            {
                throw; // Re-throw license-related exceptions
            }
            catch (Exception)
            {
                return false;
            }
        }

        public async Task<bool> AddPunchRecordAsync(PunchRecord record)
        {
            try
            {
                ValidateLicenseStatus();
                using (var context = GetContext())
                {
                    context.PunchRecords.Add(record);
                    await context.SaveChangesAsync();
                    return true;
                }
            }
            catch (UnauthorizedAccessException)
            {
                throw; // Re-throw license-related exceptions
            }
            catch (Exception)
            {
                return false;
            }
        }

        public async Task<bool> UpdateEmployeeAsync(Employee employee)
        {
            try
            {
                ValidateLicenseStatus();
                using (var context = GetContext())
                {
                    // FindAsync loads and tracks the stored row, and here it is used only to read
                    // its admin flag.
                    var existingEmployee = await context.Employees.FindAsync(employee.Id);

                    // If this is admin employee, ensure critical properties are preserved
                    if (existingEmployee != null && existingEmployee.IsAdmin)
                    {
                        // Preserve admin status and active state
                        employee.IsAdmin = true;
                        // The incoming object is changed in place, so the caller's instance also
                        // ends up with these values.
                        employee.IsActive = true;
                    }

                    // Update on the passed object would conflict with an already tracked instance
                    // that has the same key, so that instance is detached first.
                    if (existingEmployee != null && !ReferenceEquals(existingEmployee, employee))
                    {
                        context.Entry(existingEmployee).State = EntityState.Detached;
                    }

                    // Update marks every property as modified, so every column is written from the
                    // passed object. If no row has this Id, the save affects no rows, EF throws,
                    // and the method returns false.
                    context.Employees.Update(employee);
                    await context.SaveChangesAsync();
                    return true;
                }
            }
            catch (UnauthorizedAccessException)
            {
                throw; // Re-throw license-related exceptions
            }
            catch (Exception)
            {
                return false;
            }
        }

        public async Task<bool> UpdatePunchRecordAsync(PunchRecord record)
        {
            try
            {
                ValidateLicenseStatus();
                using (var context = GetContext())
                {
                    // Every column is overwritten from the passed record. Nothing is loaded first,
                    // so there is no tracked copy to detach.
                    context.PunchRecords.Update(record);
                    await context.SaveChangesAsync();
                    return true;
                }
            }
            catch (UnauthorizedAccessException)
            {
                throw; // Re-throw license-related exceptions
            }
            catch (Exception)
            {
                return false;
            }
        }

        public async Task<bool> DeleteEmployeeAsync(Employee employee)
        {
            try
            {
                ValidateLicenseStatus();
                using (var context = GetContext())
                {
                    // Prevent deletion of admin account
                    if (employee.IsAdmin)
                    {
                        // The check reads IsAdmin on the passed object, not on the stored row. The
                        // exception is thrown inside the try and reaches the caller through the
                        // InvalidOperationException catch below.
                        throw new InvalidOperationException("Cannot delete admin account");
                    }

                    // Remove attaches the object and deletes it by key, and the cascade rule
                    // removes the employee's punch records along with it.
                    context.Employees.Remove(employee);
                    await context.SaveChangesAsync();
                    return true;
                }
            }
            catch (UnauthorizedAccessException)
            {
                throw; // Re-throw license-related exceptions
            }
            catch (InvalidOperationException)
            {
                throw; // Re-throw our custom exception
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// This method skips the license check. It returns true when no employee other than the
        /// excluded one has this PIN. On any error it returns false, so callers treat a failed
        /// lookup as a taken PIN. Example: employee 3 saving its own unchanged PIN passes
        /// excludeEmployeeId 3, finds no match, and gets true.
        /// </summary>
        public async Task<bool> IsPinUniqueAsync(string pin, int? excludeEmployeeId = null)
        {
            try
            {
                using (var context = GetContext())
                {
                    if (excludeEmployeeId.HasValue)
                    {
                        return !await context.Employees
                            .AnyAsync(e => e.Pin == pin && e.Id != excludeEmployeeId);
                    }
                    return !await context.Employees.AnyAsync(e => e.Pin == pin);
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public async Task<bool> DeletePunchRecordAsync(PunchRecord record)
        {
            try
            {
                ValidateLicenseStatus();
                using (var context = GetContext())
                {
                    // Deletes by the record's key. If the record no longer exists, the save throws
                    // and the method returns false.
                    context.PunchRecords.Remove(record);
                    await context.SaveChangesAsync();
                    return true;
                }
            }
            catch (UnauthorizedAccessException)
            {
                throw; // Re-throw license-related exceptions
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void Dispose()
        {
        }
    }
}
