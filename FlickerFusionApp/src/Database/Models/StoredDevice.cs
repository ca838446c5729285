/*
 * SQLite row that records a device by address and serial number, with an auto-incremented key.
 */
using LorsaLio.Data;
using SQLite;

namespace FlickerFusionApp.Database.Models;

public class StoredDevice : IDataModel
{
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }

    public string DeviceAddress { get; set; }
    public string DeviceSerialNumber { get; set; }
    public int Modified { get; set; }
}
