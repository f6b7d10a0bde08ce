/*
 * Stores one clock-in or clock-out event. EmployeeId is the foreign key behind the Employee
 * navigation property, and IsModifiedByAdmin is a flag stored with the punch.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SimplePunchTimeTracker.Models
{
    public class PunchRecord
    {
        [Key]
        public int Id { get; set; }

        public int EmployeeId { get; set; }

        public DateTime PunchTime { get; set; }

        public PunchType PunchType { get; set; }
        
        public bool IsModifiedByAdmin { get; set; }

        [ForeignKey("EmployeeId")]
        public virtual Employee Employee { get; set; }

        public PunchRecord()
        {
        }
    }
}
