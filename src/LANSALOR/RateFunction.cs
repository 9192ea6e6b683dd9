using System;
using System.CodeDom.Compiler;
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.CSharp;

namespace LANSALOR {

  /// <summary>
  /// Compiles a rate function, a C# expression of type double over the array state (a count for
  /// each symbol id), and evaluates it for a state.
  /// </summary>
  [Serializable]
  public class CSharpCodeExpressionEvaluator
  {
    [NonSerialized]
    MethodInfo rateFunction;

    /// <summary>
    /// Compiles the source in memory; false when it does not compile.
    /// </summary>
    public bool init(string source) {
      string code = "using System;\n" +
                    "public static class RateFunction {\n" +
                    "  public static double Evaluate(long[] state) {\n" +
                    "    return (double)(" + source + ");\n" +
                    "  }\n" +
                    "}\n";
      CompilerParameters parameters = new CompilerParameters(new string[]{"System.dll"});
      parameters.GenerateInMemory = true;
      using (CSharpCodeProvider provider = new CSharpCodeProvider()) {
        CompilerResults results = provider.CompileAssemblyFromSource(parameters, code);
        if (results.Errors.HasErrors) {
          return false;
        }
        rateFunction = results.CompiledAssembly.GetType("RateFunction").GetMethod("Evaluate");
      }
      return true;
    }

    public double evalRateFunction(object state) {
      return (double)rateFunction.Invoke(null, new object[]{state});
    }
  }

  public static class SyntaxPreprocessor
  {
    static readonly Regex species = new Regex(@"\[\s*([^\[\]\s]+)\s*\]");

    /// <summary>
    /// Each species, written [name], becomes the state's entry for that name's id; an unknown
    /// name gives id -1. The rest stays as written.
    /// </summary>
    public static string PreprocessSource(string src, SymbolTable st) {
      SymbolLookup.Lookups.InverseLookupFunction lookup = new SymbolLookup.Lookups.InverseLookupFunction(st);
      return species.Replace(src, m => "state[" + lookup.Invoke(m.Groups[1].Value) + "]");
    }
  }

}
