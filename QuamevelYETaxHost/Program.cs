// Example of the agent host's part: the maker's local agent program, which cannot be had here, loads the
// plug-in and calls FunctionProxy with each encrypted request from the web page. This does that once.
using System;
using Zalvinor.Quamevel.YETax;

namespace QuamevelYETaxHost
{
    class Program
    {
        /// <summary>
        /// The encrypted request comes as the first argument or on standard input; the answer is printed.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            string request = args.Length > 0 ? args[0] : Console.In.ReadToEnd().Trim();
            Console.WriteLine(new QuamevelYETax().FunctionProxy(request));
        }
    }
}
