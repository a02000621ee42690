namespace SkyDrive
{
    static class Program
    {
        /// <summary>
        /// SkyDrive.exe &lt;Command&gt; [&lt;parameter&gt;]: runs that one method of Interface_SkyDriveFunc.
        /// </summary>
        static void Main(string[] args)
        {
            typeof(Interface_SkyDriveFunc).GetMethod(args[0]).Invoke(new Interface_SkyDriveFunc(), args.Length > 1 ? new object[] { args[1] } : null);
        }
    }
}
