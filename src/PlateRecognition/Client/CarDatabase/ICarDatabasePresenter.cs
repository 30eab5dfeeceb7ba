/*
 * Contract for the car database window: showing it, adding or updating a record by plate number,
 * and events for modification and closing.
 */
using System;
using PlateRecognition.Common;

namespace PlateRecognition.Client.CarDatabase
{
    interface ICarDatabasePresenter
    {
        event Action CarDatabaseModified;
        event Action CarDatabaseClosed;
        void AddNewRecord(string plateNumber);
        void ShowDatabase();
        void UpdateRecord(string plateNumber);
    }
}
