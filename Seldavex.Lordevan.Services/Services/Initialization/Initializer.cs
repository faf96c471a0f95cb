using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Seldavex.Lordevan.Services.Initialization
{
    /// <summary>
    /// Runs the start-up steps one after the other, in the order given.
    /// </summary>
    public class Initializer
    {
        private readonly IEnumerable<IInitializable> initializables;

        public Initializer(IEnumerable<IInitializable> initializables)
        {
            this.initializables = initializables;
        }

        public async Task Initialize(IProgress<string> progress)
        {
            foreach (var initializable in initializables)
            {
                await initializable.Initialize(progress);
            }
        }
    }
}
