// Runs the real EvroDex App on the console phone: commands are read from standard input, typed or piped.
using System;
using ConsolePhone;
using EvroDex;

Console.WriteLine(Phone.Usage);
var phone = new Phone(() => new App());
string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    phone.Command(line);
}
phone.Quit();
