/*
 * Event data that carries the list of newly seen plate records to PlatesProcessed handlers.
 */
using System;
using System.Collections.Generic;
namespace RayPlugin {

class NewRecordsEventArgs : EventArgs
{
    public List<PlateRecord> Records { get; private set; }

    public NewRecordsEventArgs(List<PlateRecord> plates)
    {
        Records = plates;
    }
}
}
