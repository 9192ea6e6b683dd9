using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

namespace LANSALOR

{
    [Serializable]

    public class SymbolTable

    {

        public Dictionary<int, string> table;

        public Dictionary<string, int> inverse_table;



        public SymbolTable()

        {

            table = new Dictionary<int, string>();

            inverse_table = new Dictionary<string, int>();

        }



        public FSharpOption<string> get(int i)

        {

            string value;

            bool isGood = table.TryGetValue(i, out value);

            if (isGood)

                return FSharpOption<string>.Some(value);



            // A null FSharpOption is how F# represents None, so callers test for null rather than
            // reading Value.
            return null;

        }



        public FSharpOption<int> inverse_get(string i)

        {

            int value;

            bool isGood = inverse_table.TryGetValue(i, out value);

            // Stored values are id + 1, so one is taken off here. add and remove undo the same
            // offset and must stay in step with it.
            if (isGood)

                return FSharpOption<int>.Some(value - 1);



            return null;

        }



        /// <summary>
        /// Each name in the table mapped to its id, the id inverse_get gives.
        /// </summary>
        public FSharpMap<string, int> idsByName
        {
            get
            {
                return MapModule.OfSeq(inverse_table.Select(kv => Tuple.Create(kv.Key, kv.Value - 1)));
            }
        }



        public int add(string elem)

        {

            int value;

            bool isGood = inverse_table.TryGetValue(elem, out value);

            if (isGood)

                return value - 1;



            // The new id is the current count. After a remove, that id can already be taken; then
            // the lowest id that a remove freed is taken instead, so the ids stay below the count.
            int id = table.Count;

            if (table.ContainsKey(id))

                id = 0;

            while (table.ContainsKey(id))

                id++;

            table.Add(id, elem);

            // inverse_table stores id + 1. For a fresh table, "a" goes in as table[0] and
            // inverse_table["a"] = 1.
            inverse_table.Add(elem, id + 1);



            return id;

        }



        public void remove(string elem)

        {

            int i;

            bool isGood = inverse_table.TryGetValue(elem, out i);

            if (isGood)

            {

                inverse_table.Remove(elem);

                table.Remove(i - 1);

            }

        }

        public override string ToString()

        {

            var buffer = new System.Text.StringBuilder("[ ");



            foreach (var elem in table)

                buffer.Append("( " + elem.Key.ToString() + " , " + elem.Value.ToString() + " )");



            buffer.Append(" ]");



            return buffer.ToString();

        }

    }

}


namespace SymbolLookup
{
    internal static class Lookups
    {
        [Serializable]
        internal class InverseLookupFunction : FSharpFunc<string, string>
        {
            public LANSALOR.SymbolTable Symbols;

            internal InverseLookupFunction(LANSALOR.SymbolTable s)
            {
                this.Symbols = s;
            }

            public override string Invoke(string name)
            {
                FSharpOption<int> id = Symbols.inverse_get(name);

                // An unknown symbol turns into the text "-1".
                if (id == null)
                    return "-1";

                return id.Value.ToString();
            }
        }
    }
}
