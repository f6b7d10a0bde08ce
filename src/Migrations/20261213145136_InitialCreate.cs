/*
 * Builds the initial SQLite schema: an Employees table, a PunchRecords table tied to it by
 * EmployeeId, one seeded admin employee and an index on PunchRecords.EmployeeId. Down undoes this
 * by dropping the two tables, child table first.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace SimplePunchTimeTracker.Migrations
{
    /// <inheritdoc />
    public partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Decimal and DateTime columns are stored as SQLite TEXT and bools as INTEGER 0 or 1;
            // HourlySalary is the only nullable column in either table.
            migrationBuilder.CreateTable(
                name: "Employees",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    Pin = table.Column<string>(type: "TEXT", nullable: false),
                    HourlySalary = table.Column<decimal>(type: "TEXT", nullable: true),
                    IsActive = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsAdmin = table.Column<bool>(type: "INTEGER", nullable: false),
                    CreatedDate = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Employees", x => x.Id);
                });

            // PunchType holds the enum's integer value, 0 for In and 1 for Out, as declared in
            // PunchType.
            migrationBuilder.CreateTable(
                name: "PunchRecords",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    EmployeeId = table.Column<int>(type: "INTEGER", nullable: false),
                    PunchTime = table.Column<DateTime>(type: "TEXT", nullable: false),
                    PunchType = table.Column<int>(type: "INTEGER", nullable: false),
                    IsModifiedByAdmin = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PunchRecords", x => x.Id);
                    // Cascade delete: removing an employee removes all of that employee's punch
                    // records with it.
                    table.ForeignKey(
                        name: "FK_PunchRecords_Employees_EmployeeId",
                        column: x => x.EmployeeId,
                        principalTable: "Employees",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Seeds a single active admin employee with Id 1, a fixed creation time in UTC and no
            // hourly salary, so the database starts with one employee.
            migrationBuilder.InsertData(
                table: "Employees",
                columns: new[] { "Id", "CreatedDate", "HourlySalary", "IsActive", "IsAdmin", "Name", "Pin" },
                values: new object[] { 1, new DateTime(2025, 1, 1, 0, 0, 0, 0, DateTimeKind.Utc), null, true, true, "Admin", "1234" });

            // Speeds up finding an employee's punches, as the latest-punch query in MainWindow
            // does.
            migrationBuilder.CreateIndex(
                name: "IX_PunchRecords_EmployeeId",
                table: "PunchRecords",
                column: "EmployeeId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // PunchRecords goes first because its foreign key points at Employees.
            migrationBuilder.DropTable(
                name: "PunchRecords");

            migrationBuilder.DropTable(
                name: "Employees");
        }
    }
}
