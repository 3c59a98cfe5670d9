/*
 * Builds a one-line text of a method call: the method name, then each argument's text joined by
 * commas without spaces, so a method Run with the arguments 5, null and "abc" gives Run(5,,abc).
 */
using System.Linq;
using System.Text;
using System.Reflection;

namespace ArgumentFormatting
{
    class MethodArgumentFormatter
    {
        public static string FormatMethodCall(MethodBase mb,object[] parameters)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(mb.Name);
            sb.Append("(");
            for (int i=0;i<parameters.Length;i++)
            {
                object o = parameters[i];

                 string s = string.Empty;
                 if (o != null)
                 try
                 {
                     s = o.ToString();
                     // The default ToString returns the type's full name, so such values are shown
                     // as their XML serialization instead; if serializing fails, the name stays.
                     if (s == o.GetType().FullName)
                         try
                         {
                             s = ZENSANIA.Serialization.XmlSerializer.Serialize(o.GetType(), o);
                         }
                         catch { }
 

                 }
                 catch
                 {
                     // Reached when ToString itself throws.
                     s = o.GetType().FullName;
                 }

                if (i > 0)
                    sb.Append(",");
                sb.Append(s);
            }
            sb.Append(")");
           return sb.ToString();
        }
    }
}
