using System;
using System.Collections.Generic;
using Xunit;

// modGlobal's keys and sentinels are static: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LorroZo.Sockets.Tests
{
    // Gives each test empty socket keys and an empty key table, and puts the old ones back.
    public abstract class GlobalStateTest : IDisposable
    {
        private readonly GlobalObjects.TCPSocketKeys _savedKeys = modGlobal.GlobalSocketKeys;
        private readonly SortedList<int, string> _savedTable = modGlobal.EncryptionKeys;

        protected GlobalStateTest()
        {
            modGlobal.GlobalSocketKeys = new GlobalObjects.TCPSocketKeys();
            modGlobal.EncryptionKeys = new SortedList<int, string>();
        }

        public virtual void Dispose()
        {
            modGlobal.GlobalSocketKeys = _savedKeys;
            modGlobal.EncryptionKeys = _savedTable;
        }
    }
}
