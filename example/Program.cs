/*
 * Loads the module, runs each input line until input ends, reporting errors, then unloads.
 */
using System;
using SantasGifts25.Example;

var host = new Host(Console.Out);
host.LoadModule();
string line;
while ((line = Console.ReadLine()) != null) {
    try {
        host.Execute(line);
    } catch (Exception e) {
        Console.WriteLine($"Error in '{line}': {e}");
    }
}
host.Unload();
