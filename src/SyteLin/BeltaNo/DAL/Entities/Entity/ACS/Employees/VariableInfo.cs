namespace SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Employees {
    // An employee's additional field value (EmployeeInfo.Fields, the type API's GetVariable); no member is read.
    public partial class VariableInfo { }
}
