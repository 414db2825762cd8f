// Stand-in for RemoteSupport.exe, the Remote Support client, which is another program and not part
// of this project. It only prints the folder it runs from and each argument it received, in brackets.
using System;
using System.IO;
using System.Reflection;

namespace RemoteSupport
{
    class Program
    {
        static void Main(string[] args)
        {
            var folder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            Console.WriteLine($"RemoteSupport running in {folder} with arguments: {string.Join(" ", Array.ConvertAll(args, argument => $"[{argument}]"))}");
        }
    }
}
