using System;

namespace MigrationTool.Services
{
    internal enum AtlasDatabaseInitializeStatus
    {
        Success,
        NoPermission,
        AccountDisabled,
        Failed
    }

    internal interface IAtlasDatabaseService
    {
        /// <summary>
        /// Connects to the host database platform and checks that the signed-on user may migrate.
        /// </summary>
        AtlasDatabaseInitializeStatus Initialize(IProgress<string> progress);
    }
}
