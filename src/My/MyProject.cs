namespace LorroZo.Sockets.My
{
    // The part of the VB "My" namespace that modGlobal.AddToLog reads.
    internal static class MyProject
    {
        internal static class Application
        {
            internal static class Info
            {
                internal static string AssemblyName
                {
                    get { return typeof(MyProject).Assembly.GetName().Name; }
                }
            }
        }
    }
}
