using System;
using System.Runtime.CompilerServices;
using Xunit;

// The tests share Settings.Default and the one simulated NeuroNode.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NeuroNodeController.Tests
{
    internal static class TestEnvironment
    {
        /// <summary>
        /// Settings.Default keeps user.config under the local application data folder, which always exists on
        /// Windows but may not yet on a new Linux machine.
        /// </summary>
        [ModuleInitializer]
        internal static void CreateLocalApplicationData()
        {
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
        }
    }
}
