/*
 * Fills a DOCX template from the command line. Name=Value arguments go into a dictionary, then
 * DocxFormProc walks the template's fields in order, and each field whose text matches a name is
 * deleted and replaced by its answer. The result is saved to the output path. The exit code is 2
 * for bad arguments, 1 if opening or saving fails, and 0 on success.
 */
using System;
using System.Collections.Generic;
using MeldeRa;

// The host's part of filling a template: mono FillTemplate.exe TEMPLATE.docx OUTPUT.docx Name=Value ...
static class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.Error.WriteLine("usage: FillTemplate TEMPLATE.docx OUTPUT.docx Name=Value ...");
            return 2;
        }
        var answers = new Dictionary<string, string>();
        for (int i = 2; i < args.Length; i++)
        {
            int eq = args[i].IndexOf('=');
            if (eq < 0)
            {
                Console.Error.WriteLine("not Name=Value: " + args[i]);
                return 2;
            }
            // Splits at the first '=', so a value may itself contain '=': "A=b=c" maps A to "b=c".
            // If a name is repeated, its last value wins.
            answers[args[i].Substring(0, eq)] = args[i].Substring(eq + 1);
        }

        DocxFormProc proc = new DocxFormProc();
        if (!proc.Open(args[0]))
        {
            Console.Error.WriteLine(proc.GetError());
            return 1;
        }
        while (proc.GetNextField())
        {
            string field, answer;
            proc.GetFieldText(out field);
            if (answers.TryGetValue(field, out answer) && proc.DeleteField() && proc.Insert(answer))
                Console.WriteLine("«" + field + "» = " + answer);
            else
                Console.WriteLine("«" + field + "» left");
        }
        if (!proc.SaveAs(args[1]))
        {
            Console.Error.WriteLine(proc.GetError());
            return 1;
        }
        return 0;
    }
}
