using System;
using Fusion.MobileHealthFund.Host;

// The phone platform's start: set up, run the app start (AppStart's checks, then the first
// screen), then take the user's input from standard input until it ends.
var host = new ConsoleHost();
host.Setup();
host.Start();
host.Run(Console.In);
