/*
 * Holds a device's barcode settings, with both values kept as raw JSON strings.
 */
using Newtonsoft.Json;

class BarcodeSettings
{
    [JsonProperty("use_barcode")]
    public string UseBarcode { get; set; }

    [JsonProperty("scan_timeout")]
    public string ScanTimeout { get; set; }
}
