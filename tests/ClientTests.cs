/*
 * Runs the client and the reader on one small model file and checks rates, ids and error messages.
 */
using System;
using System.IO;
using LANSALOR;
using Xunit;

public class ClientTests
{
    /// <summary>
    /// Ids come in order of first mention: a, b, c are 0 to 2, x and y are 3 and 4, m and n are 5
    /// and 6.
    /// </summary>
    static readonly string[] model =
    {
        "LANSALOR Model",
        "----RLES :",
        "Rule = bind : a.b | c --0.5--> a.b.c",
        "Rule = grow : loop($s:x)[$t:y] --#0.1*[a]*[c]#--> loop($s:x.m)[$t:y]",
        "----TERM :",
        "2*a.b | c | loop(m.n)[3*a | c]",
        "----PATTERN :",
        "Pattern = hasC : c - src :",
    };

    [Fact]
    public void StartOpensAModelAndShowsEachRate()
    {
        string path = Path.GetTempFileName();
        File.WriteAllLines(path, model);
        try
        {
            new Client.ClientSession();
            ClientForm form = (ClientForm)Client.client.form;
            // Fails the test with the message instead of opening a blocking message box.
            form.showError = message => Assert.Fail(message);
            form.Open(path);
            string shown = form.view.Text.Replace(Environment.NewLine, "\n");
            Assert.Contains("----TERM :\n2*0.1 | 2 | loop(5.6)[3*0 | 2]\n", shown);
            // grow's rate is 0.1 times 5 copies of a (2 on top, 3 in the loop) times 2 of c, which
            // is 1.
            Assert.EndsWith("----RATES :\nbind : 0.5\ngrow : 1", shown);
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void ReaderBuildsTheModel()
    {
        Model m = ModelReader.Parse(model);

        Assert.Equal("grow", m.rules[1].name);
        Assert.Equal("loop($s:3)[$t:4]", m.rules[1].left.ToString());
        Assert.Equal("0.1*[a]*[c]", m.rules[1].rate_function_source);
        Assert.Equal(0.5, m.rules[0].constant_rate);
        Assert.Equal(new[] { 3, 4 }, m.variables);
        Assert.Equal("2*a.b | c |  loop( m.n ) [ 3*a | c ] ", m.term.ToString(m.symbols));
        Assert.Equal("Pattern = hasC : 2 - src : 1", m.patterns[0].ToString());
        // The empty line right after the term header still counts as the term, giving an empty
        // one.
        Assert.Empty(ModelReader.Parse(new[] { "----TERM :", "", "----RLES :", "Rule = r : _ --1--> " }).term.children);
    }

    [Fact]
    public void ReaderErrorsNameTheLine()
    {
        Assert.StartsWith("Line 2: ", Assert.Throws<FormatException>(() => ModelReader.Parse(new[] { "----RLES :", "Rule = r : a ----> b" })).Message);
        Assert.StartsWith("Line 2: not a rule", Assert.Throws<FormatException>(() => ModelReader.Parse(new[] { "----RLES :", "r : a --1--> b" })).Message);
        Assert.StartsWith("Line 3: cannot read the term at ']'", Assert.Throws<FormatException>(() => ModelReader.Parse(new[] { "", "----TERM :", "loop(a]" })).Message);
    }
}
