// The example host's start: loads the scene, then reads commands from standard input until quit or its end.
using System;

var host = new Host(Console.Out);
string line;
while ((line = Console.ReadLine()) != null)
    if (!host.Execute(line)) return;
host.Execute("quit");
