/*
 * View model for the counting-line setup: it builds a centred human-size rectangle on a fixed
 * 480x270 canvas from the alert settings, holds the two line endpoints, and shows in and out
 * counts relative to a reset baseline. Totals arrive through SetCounters, while ResetCounters and
 * IsOpticalFlow move the baseline. IsFirstDirection swaps the endpoints and counts the swaps, and
 * GetPoints uses that count's parity to undo them.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Gardalor.Analysis.TrackerNS;
using Gardalor.GUI;
using GUISDK.Controls;
using GUISDK.Helpers;

namespace PeopleCounting.Client.GUI.Configurator
{
    public class DrawingControlVm : BaseViewModel
    {
        /// <summary>
        /// Number of endpoint swaps; only its parity is read, by GetPoints.
        /// </summary>
        private int _directionChangeCount;
        /// <summary>
        /// True until IsFirstDirection is assigned for the first time.
        /// </summary>
        private bool _isDirectionNeverSet;

        public DrawingControlVm(AlertSettings settings)
        {
            ResetCountersCommand = new RelayCommand(ResetCounters);
            EnableArchiveModeCommand = new RelayCommand(EnableArchiveMode);
            DisableArchiveModeCommand = new RelayCommand(DisableArchiveMode);

            SetHumanSize(settings.ObjWidth_PC, settings.ObjHeight_PC);

            // The settings must hold at least two points; only the first two are used.
            Point1 = settings.Points[0];
            Point2 = settings.Points[1];

            _isDirectionNeverSet = true;
        }

        public ICommand ResetCountersCommand { get; }
        public ICommand EnableArchiveModeCommand { get; }
        public ICommand DisableArchiveModeCommand { get; }

        public bool IsArchiveMode
        {
            get => NotifyPropertyGet(() => IsArchiveMode);
            set => NotifyPropertySet(() => IsArchiveMode, value);
        }

        public Rect HumanRectAbs
        {
            get => NotifyPropertyGet(() => HumanRectAbs);
            set => NotifyPropertySet(() => HumanRectAbs, value);
        }

        public int InCount
        {
            get => NotifyPropertyGet(() => InCount);
            set => NotifyPropertySet(() => InCount, value);
        }

        public int OutCount
        {
            get => NotifyPropertyGet(() => OutCount);
            set => NotifyPropertySet(() => OutCount, value);
        }

        public bool ShowRecommendedSize
        {
            get => NotifyPropertyGet(() => ShowRecommendedSize);
            set => NotifyPropertySet(() => ShowRecommendedSize, value);
        }

        public bool ShowTrajectories
        {
            get => NotifyPropertyGet(() => ShowTrajectories);
            set => NotifyPropertySet(() => ShowTrajectories, value);
        }

        public bool IsOpticalFlow
        {
            get => NotifyPropertyGet(() => IsOpticalFlow);
            set
            {
                NotifyPropertySet(() => IsOpticalFlow, value);
                // Clearing the baseline makes the next SetCounters show the full totals; InCount
                // and OutCount keep their old values until that call.
                _inCntSubtract = 0;
                _outCntSubtract = 0;
            }
        }

        public Point Point1
        {
            get => NotifyPropertyGet(() => Point1);
            set => NotifyPropertySet(() => Point1, value);
        }

        public Point Point2
        {
            get => NotifyPropertyGet(() => Point2);
            set => NotifyPropertySet(() => Point2, value);
        }

        public bool IsFirstDirection
        {
            set
            {
                // On the first assignment only false swaps; after that every assignment swaps
                // whatever the value, so later assignments act as a toggle.
                if (_isDirectionNeverSet && !value) SwapPoints();
                else if (!_isDirectionNeverSet) SwapPoints();

                _isDirectionNeverSet = false;
            }
        }

        public PeopleCountingVariant CountingVariant
        {
            set
            {
                // OnlyOut hides the in count, OnlyIn hides the out count, and any other variant
                // shows both.
                ShowIn = value != PeopleCountingVariant.OnlyOut;
                ShowOut = value != PeopleCountingVariant.OnlyIn;
            }
        }

        public bool ShowIn
        {
            get => NotifyPropertyGet(() => ShowIn);
            set => NotifyPropertySet(() => ShowIn, value);
        }

        public bool ShowOut
        {
            get => NotifyPropertyGet(() => ShowOut);
            set => NotifyPropertySet(() => ShowOut, value);
        }

        /// <summary>
        /// Fixed pixel size used by SetHumanSize, so HumanRectAbs is in this coordinate space.
        /// </summary>
        public int CanvasWidth => 480;
        public int CanvasHeight => 270;

        public void SetCounters(int inCount, int outCount)
        {
            // Raw totals are kept so ResetCounters can turn them into the new baseline.
            _totalInCount = inCount;
            _totalOutCount = outCount;
            InCount = inCount - _inCntSubtract;
            OutCount = outCount - _outCntSubtract;
        }

        public List<Point> GetPoints()
        {
            // An odd count means the stored order is reversed, so the points are swapped back;
            // e.g. after one swap (A, B) is stored as (B, A) and this returns (A, B).
            if (_directionChangeCount % 2 != 0)
                return new List<Point> {Point2, Point1};
            return new List<Point> {Point1, Point2};
        }

        private void SwapPoints()
        {
            var temp = Point1;
            var temp2 = Point2;

            Point1 = temp2;
            Point2 = temp;

            _directionChangeCount++;
        }

        private int _inCntSubtract, _outCntSubtract;
        private int _totalInCount, _totalOutCount;

        private void ResetCounters(object o)
        {
            // The current totals become the subtracted baseline; e.g. totals 12 and 5 give offsets
            // 12 and 5, and a later SetCounters(15, 7) shows 3 and 2.
            _inCntSubtract = _totalInCount;
            _outCntSubtract = _totalOutCount;
            InCount = 0;
            OutCount = 0;
        }

        private void EnableArchiveMode(object o)
        {
            IsArchiveMode = true;
        }

        private void DisableArchiveMode(object o)
        {
            IsArchiveMode = false;
        }

        private void SetHumanSize(float objectWidth, float objectHeight)
        {
            // Object size is a canvas fraction and the rectangle is centred; e.g. width 0.25 and
            // height 0.5 give a top-left of (180, 67.5) and a size of 120x135.
            var x = (1.0 - objectWidth) / 2.0;
            var y = (1.0 - objectHeight) / 2.0;

            var pt = new Point(x * CanvasWidth, y * CanvasHeight);
            var sz = new Size(objectWidth * CanvasWidth, objectHeight * CanvasHeight);

            HumanRectAbs = new Rect(pt, sz);
        }
    }
}
