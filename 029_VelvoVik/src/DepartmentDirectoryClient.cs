/*
 * Gathers a directory snapshot from a REST service: the root users, then each department with its
 * users, into one ItemCatalog. Calls run one after another, so N departments cost N+2 requests.
 */
using System.Collections.Generic;

internal sealed class DepartmentDirectoryClient : ZallerenRestClient {
  public DepartmentDirectoryClient(VelvoVik.Settings.ZallerenGeneralSettings settings) : base(settings)
  {
  }

  public async System.Threading.Tasks.Task<ItemCatalog> GetDirectoryDataAsync()
  {
    List<Cardholder> rootUsers = await GetRootUsersAsync();
    List<NamedId> departments = await GetDepartmentsAsync();
    var batches = new List<CardholderBatch>();
    // No departments gives an empty SecondaryItems list.
    foreach (var department in departments)
    {
      List<Cardholder> departmentUsers = await GetDepartmentUsersAsync(department.Id);
      // The department is kept as Status, tying each user list to its source.
      var batch = new CardholderBatch() { Status = department, Cardholders = departmentUsers };
      batches.Add(batch);
    }

    // Root users become PrimaryItems, and the batches keep the order of the department list.
    var catalog = new ItemCatalog { PrimaryItems = rootUsers, SecondaryItems = batches };
    return catalog;
  }

  async System.Threading.Tasks.Task<List<Cardholder>> GetRootUsersAsync()
  {
    return await GetObjectAsync<List<Cardholder>>("/api/v1/departments/root/users");
  }

  async System.Threading.Tasks.Task<List<NamedId>> GetDepartmentsAsync()
  {
    return await GetObjectAsync<List<NamedId>>("/api/v1/departments");
  }

  async System.Threading.Tasks.Task<List<Cardholder>> GetDepartmentUsersAsync(int departmentId)
  {
    // For id 7 the path is /api/v1/departments/7/users.
    return await GetObjectAsync<List<Cardholder>>(string.Format("/api/v1/departments/{0}/users", departmentId));
  }
}
