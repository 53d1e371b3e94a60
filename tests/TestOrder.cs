// The suite runs in one fixed order, by class and test name, so that a run here and a CI run take the same path
// (xunit's default order changes from run to run, and the windows a test leaves open meet the next one's).
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: Xunit.TestCollectionOrderer("Tests.ByName", "Tests")]
[assembly: Xunit.TestCaseOrderer("Tests.ByName", "Tests")]

namespace Tests
{
    public class ByName : ITestCollectionOrderer, ITestCaseOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections) => collections.OrderBy(c => c.DisplayName, StringComparer.Ordinal);

        public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> cases) where T : ITestCase => cases.OrderBy(c => c.TestMethod.TestClass.Class.Name, StringComparer.Ordinal).ThenBy(c => c.DisplayName, StringComparer.Ordinal);
    }
}
