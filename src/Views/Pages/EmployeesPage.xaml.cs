/*
 * Lists employees in a grid and lets the user add, edit, delete and activate or deactivate them.
 * Each handler opens its own short-lived database context from DatabaseService, writes its change,
 * and most then call LoadEmployees so the grid is rebound from the database. Results are reported
 * through the hosting MainWindow's status message or through message boxes.
 */
using Microsoft.EntityFrameworkCore;
using SimplePunchTimeTracker.Models;
using SimplePunchTimeTracker.Services;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SimplePunchTimeTracker.Views.Pages
{
    /// <summary>
    /// Interaction logic for EmployeesPage.xaml
    /// </summary>
    public partial class EmployeesPage : Page
    {
        /// <summary>
        /// Supplies a new context per operation, and each handler disposes its context before
        /// returning, so no entity tracking carries over between handlers.
        /// </summary>
        private readonly DatabaseService _databaseService;
        private readonly SettingsService _settingsService;

        public EmployeesPage()
        {
            InitializeComponent();
            _databaseService = new DatabaseService();
            _settingsService = new SettingsService();
            // Runs synchronously inside the constructor, so the grid is already bound when the
            // page is first displayed.
            LoadEmployees();
        }

        /// <summary>
        /// Handles the grid checkbox whose Tag holds the employee id; WPF toggles IsChecked before
        /// raising Click, so IsChecked here is already the requested new state.
        /// </summary>
        private async void ActiveStatus_Click(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox checkBox && checkBox.Tag is int employeeId)
            {
                try
                {
                    using var context = _databaseService.GetContext();
                    // If no row has this id, nothing below runs and the checkbox keeps its toggled
                    // state.
                    var employee = await context.Employees.FindAsync(employeeId);
                    
                    if (employee != null)
                    {
                        // Check if we're deactivating an employee with punch records
                        bool hasPunchRecords = await context.PunchRecords.AnyAsync(p => p.EmployeeId == employeeId);
                        // The warning appears only when unchecking, meaning deactivating, an
                        // employee with at least one punch record; every other case goes straight
                        // to saving.
                        if (!checkBox.IsChecked.Value && hasPunchRecords)
                        {
                            var result = MessageBox.Show(
                                "This employee has punch records. Deactivating will prevent future punch operations. Continue?",
                                "Warning",
                                MessageBoxButton.YesNo,
                                MessageBoxImage.Warning);
                                
                            // Declining flips the checkbox back, so an unchecked box returns to
                            // checked, and the method returns before saving anything.
                            if (result == MessageBoxResult.No)
                            {
                                // Revert checkbox state
                                checkBox.IsChecked = !checkBox.IsChecked;
                                return;
                            }
                        }
                        
                        // Update employee status
                        employee.IsActive = checkBox.IsChecked.Value;
                        // The employee was loaded by FindAsync in this context and is tracked, so
                        // saving writes the changed IsActive value.
                        await context.SaveChangesAsync();
                        
                        string status = employee.IsActive ? "activated" : "deactivated";
                        ShowStatusMessage($"Employee {employee.Name} has been {status}.");
                    }
                }
                catch (Exception ex)
                {
                    // Any failure in the lookup, check or save lands here; reloading rebinds the
                    // grid so the checkbox shows the stored value again.
                    MessageBox.Show("Error updating employee status: " + ex.Message, "Error",
                        MessageBoxButton.OK, MessageBoxImage.Error);
                    // Reload to reset UI to match database state
                    LoadEmployees();
                }
            }
        }

        private void ShowStatusMessage(string message)
        {
            // The message is dropped silently when the page is not hosted in a MainWindow.
            if (Window.GetWindow(this) is MainWindow mainWindow)
            {
                mainWindow.ShowStatusMessage(message);
            }
        }    

        private void LoadEmployees()
        {
            // Sorting descending on a bool puts true first, so inactive Ann, active Zoe and active
            // Bob display as Bob, Zoe, Ann. ToList runs the query before the context is disposed.
            using var context = _databaseService.GetContext();
            // Get employees with active ones first
            var employees = context.Employees
                .OrderByDescending(e => e.IsActive)
                .ThenBy(e => e.Name)
                .ToList();
            EmployeesGrid.ItemsSource = employees;
        }
        
        private async void AddEmployee_Click(object sender, RoutedEventArgs e)
        {
            // Passing null rather than a grid row is what separates adding from the edit handler
            // below.
            var dialog = new EmployeeDialog(null)
            {
                Owner = Window.GetWindow(this)
            };
            
            if (dialog.ShowDialog() == true)
            {
                using var context = _databaseService.GetContext();
                context.Employees.Add(dialog.Employee);
                await context.SaveChangesAsync();
                LoadEmployees();
            }
        }
        
        private async void EditEmployee_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button button && button.DataContext is Employee employee)
            {
                var dialog = new EmployeeDialog(employee)
                {
                    Owner = Window.GetWindow(this)
                };
                
                if (dialog.ShowDialog() == true)
                {
                    using var context = _databaseService.GetContext();
                    // The grid rows came from a context that is already disposed, so this context
                    // does not track the edited employee; marking it Modified attaches it, and
                    // SaveChangesAsync then updates all of its columns.
                    context.Entry(dialog.Employee).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                    await context.SaveChangesAsync();
                    LoadEmployees();
                }
            }
        }
        
        private async void DeleteEmployee_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button button && button.DataContext is Employee employee)
            {
                try
                {
                    // Check if employee is protected from deletion
                    if (employee.IsAdmin)
                    {
                        // The admin check runs before any confirmation, so the admin row is
                        // refused without a prompt.
                        MessageBox.Show("The admin account cannot be deleted.", 
                                       "Operation Not Allowed", 
                                       MessageBoxButton.OK, 
                                       MessageBoxImage.Warning);
                        return;
                    }
                
                    var result = MessageBox.Show($"Are you sure you want to delete employee {employee.Name}?", 
                                                "Confirm Delete", 
                                                MessageBoxButton.YesNo, 
                                                MessageBoxImage.Warning);
                    
                    if (result == MessageBoxResult.Yes)
                    {
                        // The database service performs the removal; a false result means failure,
                        // and thrown exceptions go to the handlers below.
                        bool success = await _databaseService.DeleteEmployeeAsync(employee);
                        if (success)
                        {
                            // The name is still read from the in-memory employee object after the
                            // row has been deleted.
                            LoadEmployees();
                            ShowStatusMessage($"Employee {employee.Name} has been deleted.");                       }
                        else
                        {
                            MessageBox.Show("Failed to delete employee.", 
                                           "Error", 
                                           MessageBoxButton.OK, 
                                           MessageBoxImage.Error);
                        }
                    }
                }
                catch (InvalidOperationException ex)
                {
                    // InvalidOperationException gets its own warning box carrying the thrown
                    // message. In neither catch block is the grid reloaded.
                    MessageBox.Show(ex.Message, 
                                   "Operation Not Allowed", 
                                   MessageBoxButton.OK, 
                                   MessageBoxImage.Warning);
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"An error occurred: {ex.Message}", 
                                   "Error", 
                                   MessageBoxButton.OK, 
                                   MessageBoxImage.Error);
                }
            }
        }
    }
}
