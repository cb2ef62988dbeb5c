// The stand-in phone (the host): starts VoiceNotes as the phone does and reads commands from standard
// input, one a line, printing the screen after each. Options: --fresh, --mic FILE, --speaker FILE.
using System;
using System.IO;
using PhoneHost;

var phone = new Phone(typeof(VoiceNotes.App).Assembly, Console.In, Console.Out);
for (int i = 0; i < args.Length; i++) {
    switch (args[i]) {
        case "--fresh": Phone.Fresh(); break;
        case "--mic": phone.MicInput = File.OpenRead(args[++i]); break;
        case "--speaker": phone.Speaker = File.Create(args[++i]); break;
        default: Console.Error.WriteLine("Unknown option " + args[i]); return 2;
    }
}
phone.Start();
Console.Write(phone.Show());
string line;
while (!phone.Closed && (line = Console.ReadLine()) != null) {
    if (line.Trim() == "") continue;
    Console.WriteLine("> " + line);
    try {
        Console.Write(phone.Run(line));
    } catch (Exception ex) {
        Console.WriteLine("! " + ex.Message);
    }
}
phone.Close();
phone.Speaker?.Dispose();
return 0;
