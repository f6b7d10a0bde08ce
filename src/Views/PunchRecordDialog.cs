/*
 * Shows a modal form that either creates a punch record or edits an existing one, saving the
 * change through a new context from DatabaseService. The constructor fills the employee and punch
 * type lists before InitializeValues runs, because selecting the edited record's employee searches
 * the combo box items already loaded. On save, input is checked, the date and time pickers are
 * merged into one timestamp, and the record is added or updated with IsModifiedByAdmin set. Result
 * then exposes the saved record, and DialogResult true closes the dialog for the caller.
 */
using System;
using System.Linq;
using System.Windows;
using SimplePunchTimeTracker.Models;
using SimplePunchTimeTracker.Services;

namespace SimplePunchTimeTracker.Views
{
    public partial class PunchRecordDialog : Window
    {
        private readonly DatabaseService _databaseService;
        /// <summary>
        /// Null means a new record is being created; otherwise this copy is only read, and
        /// SaveButton_Click loads the tracked entity by its Id.
        /// </summary>
        private readonly PunchRecord _existingRecord;
        /// <summary>
        /// Assigned before SaveChanges runs, so it can hold a record whose save then failed; it
        /// describes a stored record only when DialogResult is true.
        /// </summary>
        public PunchRecord Result { get; private set; }

        public PunchRecordDialog(PunchRecord? record = null)
        {
            InitializeComponent();
            _databaseService = new DatabaseService();
            _existingRecord = record;

            // The order matters: InitializeValues selects items from the lists these two calls
            // fill.
            LoadEmployees();
            LoadPunchTypes();
            InitializeValues();
        }

        private void LoadEmployees()
        {
            using (var context = _databaseService.GetContext())
            {
                var employees = context.Employees
                    .OrderBy(e => e.Name)
                    .ToList();
                // The context is disposed when this block ends, so the combo box keeps plain
                // Employee objects, not live query results.
                EmployeeComboBox.ItemsSource = employees;
                EmployeeComboBox.DisplayMemberPath = "Name";
            }
        }

        private void LoadPunchTypes()
        {
            PunchTypeComboBox.ItemsSource = Enum.GetValues(typeof(PunchType));
        }

        private void InitializeValues()
        {
            if (_existingRecord != null)
            {
                Title = "Edit Punch Record";
                using (var context = _databaseService.GetContext())
                {
                    var employee = context.Employees
                        .FirstOrDefault(e => e.Id == _existingRecord.EmployeeId);

                    // Matching is by Id because the list's objects come from another context than
                    // the edited record. If no Id matches, nothing is selected and ValidateInput
                    // later asks for an employee.
                    foreach (Employee item in EmployeeComboBox.Items)
                    {
                        if (item.Id == _existingRecord.EmployeeId)
                        {
                            EmployeeComboBox.SelectedItem = item;
                            break;
                        }
                    }

                    DatePicker.SelectedDate = _existingRecord.PunchTime.Date;
                    // Only the time of day of this value matters; SaveButton_Click takes the date
                    // from DatePicker instead.
                    TimePicker.SelectedTime = _existingRecord.PunchTime;
                    PunchTypeComboBox.SelectedItem = _existingRecord.PunchType;
                }
            }
            else
            {
                Title = "New Punch Record";
                DatePicker.SelectedDate = DateTime.Today;
                // Both pickers default to the current moment, and a new record starts with no
                // punch type selected.
                TimePicker.SelectedTime = DateTime.Now;
            }
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            if (!ValidateInput()) return;

            try
            {
                using var context = _databaseService.GetContext();

                // Value cannot be empty here because ValidateInput returned false for either empty
                // picker. Example: a selected date at midnight plus a picked time of 08:30:15
                // gives that date at 08:30:15; the time picker's own date part is dropped by
                // TimeOfDay.
                var punchTime = DatePicker.SelectedDate.Value.Date
                    .Add(TimePicker.SelectedTime.Value.TimeOfDay);

                var employee = (Employee)EmployeeComboBox.SelectedItem;

                if (_existingRecord == null)
                {
                    // Criar novo registro
                    Result = new PunchRecord
                    {
                        EmployeeId = employee.Id,
                        PunchTime = punchTime,
                        PunchType = (PunchType)PunchTypeComboBox.SelectedItem,
                        IsModifiedByAdmin = true
                    };
                    // Add only tracks the entity; the insert happens at SaveChanges.
                    context.PunchRecords.Add(Result);
                }
                else
                {
                    // Atualizar registro existente
                    var record = context.PunchRecords
                        .FirstOrDefault(p => p.Id == _existingRecord.Id);

                    // If the record was deleted meanwhile, the error below is shown and the dialog
                    // stays open.
                    if (record != null)
                    {
                        record.EmployeeId = employee.Id;
                        record.PunchTime = punchTime;
                        record.PunchType = (PunchType)PunchTypeComboBox.SelectedItem;
                        record.IsModifiedByAdmin = true;
                        Result = record;
                    }
                    else
                    {
                        throw new InvalidOperationException("The record no longer exists.");
                    }
                }

                // A single SaveChanges commits either the insert or the update. DialogResult is
                // set only after it returns, so any failure leaves the dialog open.
                context.SaveChanges();
                DialogResult = true;
            }
            catch (Exception ex)
            {
                // Covers database errors and the missing record case; the user can correct the
                // input and save again.
                MessageBox.Show(
                    $"Error saving punch record: {ex.Message}",
                    "Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Fields are checked in a fixed order and the check stops at the first empty one, so one
        /// warning shows at a time.
        /// </summary>
        private bool ValidateInput()
        {
            if (EmployeeComboBox.SelectedItem == null)
            {
                MessageBox.Show(
                    "Please select an employee.",
                    "Validation Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return false;
            }

            if (!DatePicker.SelectedDate.HasValue)
            {
                MessageBox.Show(
                    "Please select a date.",
                    "Validation Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return false;
            }

            if (!TimePicker.SelectedTime.HasValue)
            {
                MessageBox.Show(
                    "Please select a time.",
                    "Validation Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return false;
            }

            if (PunchTypeComboBox.SelectedItem == null)
            {
                MessageBox.Show(
                    "Please select a punch type.",
                    "Validation Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return false;
            }

            return true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Closes without touching the database; Result stays null.
            DialogResult = false;
        }
    }
}
