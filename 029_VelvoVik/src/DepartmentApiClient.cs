/*
 * Builds an org chart from a REST API: first the users outside any department, then the department
 * list, then each department's users. Every request goes through GetObjectAsync with a relative
 * path and is awaited before the next one starts. The results go into a ResourceCatalog, with root
 * users in ResourceItems and one result per department in DeviceItems.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using VelvoVik.Settings;

internal sealed class DepartmentApiClient : ZallerenRestClient{
    public DepartmentApiClient(ZallerenGeneralSettings settings) : base(settings){}

    /// <summary>
    /// Получить список департаментов и пользователей в них
    /// </summary>
    public async Task<ResourceCatalog> GetOrgChartAsync(){
        List<Cardholder>  rootUsers = await GetRootUsersAsync();

        List<NamedItem> departments = await GetDepartmentsAsync();
        List<CardholderResult> departmentResults = new List<CardholderResult>();
        // Departments are fetched one after another, so N departments cost N+2 requests; for
        // example, 3 departments make 5.
        foreach (NamedItem department in departments){
            List<Cardholder> departmentUsers = await GetDepartmentUsersAsync(department.Id);
            // The department itself goes in Status, which pairs it with its own users.
            CardholderResult departmentResult = new CardholderResult {Status = department, Cardholders = departmentUsers};
            departmentResults.Add(departmentResult);
        }

        ResourceCatalog catalog = new ResourceCatalog {ResourceItems = rootUsers, DeviceItems = departmentResults};
        return catalog;
    }


    /// <summary>
    /// Получить все департаменты
    /// </summary>
    private async Task<List<NamedItem>> GetDepartmentsAsync(){
        var departments = await GetObjectAsync<List<NamedItem>>("/api/v1/departments");
        return departments;
    }

    /// <summary>
    /// Получить список пользователей без департаментов
    /// </summary>
    private async Task<List<Cardholder>> GetRootUsersAsync(){
        var users = await GetObjectAsync<List<Cardholder>>("/api/v1/departments/root/users");
        return users;
    }

    /// <summary>
    /// Получить список пользователей в департаменте
    /// </summary>
    private async Task<List<Cardholder>> GetDepartmentUsersAsync(int departmentId){
        // The id goes into the path, so id 7 gives "/api/v1/departments/7/users".
        var users = await GetObjectAsync<List<Cardholder>>(string.Format("/api/v1/departments/{0}/users", departmentId));
        return users;
    }

}
