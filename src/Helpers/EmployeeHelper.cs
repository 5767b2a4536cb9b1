using LifeInCalradia_Housing.Models;

namespace LifeInCalradia_Housing.Helpers
{
    /// <summary>
    /// Employee rules for callers outside the Employee model; the cost table stays in Employee.
    /// </summary>
    public static class EmployeeHelper
    {
        public static int GetEmployeeCostByRole(Employee.EnumRole role) => Employee.GetEmployeeCostByRole(role);
    }
}
