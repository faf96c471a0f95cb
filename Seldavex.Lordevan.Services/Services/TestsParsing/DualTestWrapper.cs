using System;
using System.Collections.Generic;
using Prism.Mvvm;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Enumerations;

namespace Seldavex.Lordevan.Services.TestsParsing
{
    /// <summary>
    /// The tests of both ears taken together. What they share (screener, facility, screening
    /// stage) is edited on the left test and handed to the right one.
    /// </summary>
    public class DualTestWrapper : BindableBase, ITestWrapper
    {
        private Test leftTest;
        private Test rightTest;

        public DualTestWrapper(Test leftTest, Test rightTest)
        {
            this.leftTest = leftTest;
            this.rightTest = rightTest;
        }

        public Test LeftTest
        {
            get => leftTest;
            private set => SetProperty(ref leftTest, value);
        }

        public Test RightTest
        {
            get => rightTest;
            private set => SetProperty(ref rightTest, value);
        }

        public TestMethod Method => LeftTest.Method;

        public DateTime Date => LeftTest.Date;

        public IEnumerable<Test> Tests => new[] { LeftTest, RightTest };

        public DualTestWrapper TransferChangesFromLeftToRight()
        {
            RightTest.Screener = LeftTest.Screener;
            RightTest.Facility = LeftTest.Facility;
            RightTest.ScreeningStage = LeftTest.ScreeningStage;
            return this;
        }

        /// <summary>
        /// For tests recorded on the wrong ears: each test keeps its measurement and is moved to
        /// the other ear.
        /// </summary>
        public DualTestWrapper SwapSides()
        {
            var formerLeft = LeftTest;
            LeftTest = RightTest;
            RightTest = formerLeft;
            LeftTest.Side = EarSide.Left;
            RightTest.Side = EarSide.Right;
            return this;
        }

        public TestDetails ToTestDetails(TestDataParserService testDataParserService)
        {
            return new TestDetails
            {
                Left = testDataParserService.Parse(LeftTest),
                Right = testDataParserService.Parse(RightTest)
            };
        }
    }
}
