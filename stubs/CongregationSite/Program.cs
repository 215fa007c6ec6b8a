// Starts the site replacement on 127.0.0.1 at the port given on the command line, until it is stopped.
using System;
using System.IO;
using System.Threading;
using CongregationSite;

new Site(Path.Combine(AppContext.BaseDirectory, "families.csv"), int.Parse(args[0]), Console.Out).Start();
Console.WriteLine("Congregation site on http://127.0.0.1:" + args[0]);
Thread.Sleep(Timeout.Infinite);
