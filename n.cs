using System; using System.Diagnostics;
class T{ static void Main(string[] a){ var q=Process.GetProcessById(int.Parse(a[0])); Console.WriteLine(q.ProcessName);}}
