using System;
using System.IO;
using QspiHost;
using ViperStubs;

// The project's start: runs the jobs on its command line on one simulated DUT (id 1, a fresh S25FL256S).
//   Name=Value        a setting of the driver or of its operations, for the jobs after it
//   program FILE      Program + Verify the pages FILE covers, from page 0
//   verify FILE       Verify those pages
//   read FILE PAGES   Read PAGES pages from page 0 into FILE
var host = new HostSequence(new SimulatedDut(1));
Console.WriteLine(host.CatalogIdentity());
try
{
    for (int i = 0; i < args.Length; i++)
    {
        int equals = args[i].IndexOf('=');
        if (equals > 0)
        {
            host.Set(args[i].Substring(0, equals), args[i].Substring(equals + 1));
            continue;
        }

        string job = args[i];
        string file = args[++i];
        JobResult result;
        switch (job)
        {
            case "program":
                result = host.Program(File.ReadAllBytes(file));
                break;
            case "verify":
                result = host.Verify(File.ReadAllBytes(file));
                break;
            case "read":
                result = host.Read(int.Parse(args[++i]));
                if (result.Passed)
                {
                    File.WriteAllBytes(file, result.Data);
                }

                break;
            default:
                throw new ArgumentException(string.Format("unknown job '{0}'", job));
        }

        Console.WriteLine(result.Passed ? string.Format("{0} {1}: PASS", job, file) : string.Format("{0} {1}: FAIL {2}: {3}", job, file, result.Code, result.Message));
        if (!result.Passed)
        {
            return 1;
        }
    }
}
catch (Exception exception) when (exception is ArgumentException || exception is IndexOutOfRangeException || exception is FormatException || exception is IOException)
{
    Console.Error.WriteLine("error: {0}", exception.Message);
    Console.Error.WriteLine("usage: dotnet run --project example -- [Name=Value | program FILE | verify FILE | read FILE PAGES] ...");
    return 2;
}

return 0;
