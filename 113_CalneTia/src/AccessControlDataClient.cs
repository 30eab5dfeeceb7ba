/*
 * Fetches the device, device group, door and door group lists as JSON through the request client
 * and turns each response's rows into shared AccessItem or AccessGroup lists. GetAccessDataAsync
 * runs the four fetches and packs the results into one EventCollections. Every fetch goes through
 * GetResourceAsync, which builds the path and deserializes the typed wrapper.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CalneTia.Common;

public class AccessControlDataClient
{
	private readonly IAsyncRequestClient requestClient;

	public AccessControlDataClient(IAsyncRequestClient client)
	{
		requestClient = client;
	}

	public async Task<List<AccessItem>> GetDevicesAsync()
	{
		// Cast throws InvalidCastException if any row is not an AccessItem.
		List<AccessItem> devices = (await GetResourceAsync<DeviceResponse>("devices")).Devices.Rows.Cast<AccessItem>().ToList();
		return devices;
	}

	public async Task<List<AccessGroup>> GetDeviceGroupsAsync()
	{
		List<AccessGroup> deviceGroups = (await GetResourceAsync<DeviceGroupResponse>("device_groups")).Groups.Rows.Cast<AccessGroup>().ToList();
		return deviceGroups;
	}

	public async Task<List<AccessItem>> GetDoorsAsync()
	{
		List<AccessItem> doors = (await GetResourceAsync<DoorQueryResponse>("doors")).DoorCollection.Rows.Cast<AccessItem>().ToList();
		return doors;
	}

	public async Task<List<AccessGroup>> GetDoorGroupsAsync()
	{
		List<AccessGroup> doorGroups = (await GetResourceAsync<DoorGroupResponse>("door_groups")).DoorGroups.Rows.Cast<AccessGroup>().ToList();
		return doorGroups;
	}

	public async Task<EventCollections> GetAccessDataAsync()
	{
		// The fetches run one after another, so a failure in any of them ends the call with no
		// partial result.
		List<AccessItem> devices = await GetDevicesAsync();
		List<AccessGroup> deviceGroups = await GetDeviceGroupsAsync();
		List<AccessItem> doors = await GetDoorsAsync();
		List<AccessGroup> doorGroups = await GetDoorGroupsAsync();
		return new EventCollections
		{
			PrimaryItems = devices,
			PrimaryLogs = deviceGroups,
			SecondaryItems = doors,
			SecondaryLogs = doorGroups
		};
	}

	private async Task<T> GetResourceAsync<T>(string resourceName)
	{
		// For example, "doors" is requested as "/api/doors".
		string response = await requestClient.SendRequestAsync($"/api/{resourceName}");
		string json = response;
		try
		{
			T result = JsonConvert.DeserializeObject<T>(json);
			return result;
		}
		catch (JsonReaderException exception)
		{
			// Only JsonReaderException is wrapped, together with the raw JSON; other exceptions
			// propagate unchanged.
			throw new ResponseParseException(json, exception);
		}
	}
}
