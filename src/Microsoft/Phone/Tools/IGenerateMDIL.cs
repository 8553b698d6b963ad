/*
 * Contract for one generation call reporting success, a cleanup call, and four file-path lists,
 * two of them xap-relative.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Microsoft.Phone.Tools
{
    public interface IGenerateMDIL
    {
        void Cleanup();
        bool GenerateMDILTask();

        List<string> MDILFileList { get; }
        List<string> MSILFileList { get; } 
        List<string> XapRelativeMDILFileList { get; }
        List<string> XapRelativeMSILFileList { get; }

    }    
}
