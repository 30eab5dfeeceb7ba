/*
 * Data holders: a main image and a plate image, both null at start, plus the event args
 * MetaInfoControlMini raises, one with the plate text for adding a car and one with the car id for
 * editing one.
 */
using System;
using System.Windows.Media;
using AutoVPRSPlugin;

namespace PlateRecognition.Client.FileWindow
{
    public class ResultFramesFromArchive
    {
        public ImageSource MainImg;
        public ImageSource PlateImg;

        public ResultFramesFromArchive()
        {
            MainImg = null;
            PlateImg = null;
        }
    }

    public class AddCarEventArgs : EventArgs
    {
        public string SourcePlate { get; set; }
    }

    public class EditCarEventArgs : EventArgs
    {
        public Guid CarId { get; set; }
    }
}
