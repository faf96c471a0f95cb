/*
 * Wraps a single ear's test for the patient screen's list: method and date come from that test,
 * Tests holds only it, and its details are parsed from it alone.
 */
using System;
using System.Collections.Generic;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Enumerations;

namespace Seldavex.Lordevan.Services.TestsParsing
{
    public class SingleTestWrapper : ITestWrapper
    {
        public SingleTestWrapper(Test test)
        {
            Test = test;
        }

        public Test Test { get; }

        public TestMethod Method => Test.Method;

        public DateTime Date => Test.Date;

        public IEnumerable<Test> Tests => new[] { Test };

        public TestDetails ToTestDetails(TestDataParserService testDataParserService) => testDataParserService.Parse(Test);
    }
}
