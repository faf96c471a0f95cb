using System;
using System.Threading.Tasks;

namespace Seldavex.Lordevan.Services.Initialization
{
    /// <summary>
    /// A step of the program's start-up; it reports what it does through progress.
    /// </summary>
    public interface IInitializable
    {
        Task Initialize(IProgress<string> progress);
    }
}
