/*
 * Connects the card's name-based read and write calls to a user script object, and writes
 * generated method stubs into the script editor tabs. Each getter and setter first makes sure
 * activeUserScript exists. The scalar calls then let GetAttribute split the name, and every call
 * resolves that name by reflection on the script object: a public property first, then a public
 * field, then a public method. The returned count says how many names were recognized; a query
 * call only counts and neither reads nor writes. On the designer side, a function kind leads
 * either to jumping to existing code or to inserting a new stub, and addProjectTextEditors,
 * addProjecTitels and the scriptEngineOptions tab lists are kept in step.
 */
using System;
using System.Text;
using System.Reflection;
using System.Windows.Forms;
using System.ComponentModel;
using System.Xml.Serialization;

namespace LORREVEX.Framework.Forms
{
   #region Namespace imports

   using LORREVEX.Framework.Controls;
   using LORREVEX.Framework.Interface;
   using LORREVEX.Framework.Logging;
   using LORREVEX.Framework.Options;
   using LORREVEX.Framework.Properties;
   using LORREVEX.Framework.Tools;
   using LORREVEX.Framework.WinFormsUI.Docking;

   using QWhale.Editor;
   using QWhale.Editor.TextSource;   

   #endregion

   public partial class ScriptEngine : Card
   {
      #region Card Interface

      /// <summary>
      /// Returns 1 when name matches a readable script member that can be expressed as a double,
      /// and 0 otherwise; with query true only the count is computed. Booleans map to 1 or 0, and
      /// other types need a TypeConverter that can convert to double. The lookup stops at the first
      /// kind of member found, so a write-only or non-convertible property hides a field or method
      /// of the same name. Example: a public int property holding 5 gives qty 1 and value 5.0.
      /// </summary>
      public override int GetValue(string name, out double value, bool query, bool stored)
      {
         int qty = 0;
         // Sentinel left in value when nothing matches or query is true; the returned count, not
         // this value, tells whether anything was read.
         value = -999999999.0;

         // ScriptHasErrors is answered before any other lookup and returns on its own, so it never
         // reaches GetAttribute or the reflection below.
         if (name == "ScriptHasErrors")
         {
            qty += 1;
            if (!query)
            {
               // A build is tried here only when no script instance exists yet; an existing
               // instance counts as error-free and is not rebuilt.
               if (activeUserScript == null)
               {
                  bool noScript;
                  bool success = CreateScript(true, false, false, out noScript);
                  if (success)
                  {
                     value = 0;
                  }
                  else
                  {
                     // noScript separates a missing script from a failing one: a missing script
                     // gives 0, and 1 is reported only when creation fails while noScript is
                     // false.
                     if (noScript)
                     {
                        value = 0;
                     }
                     else
                     {
                        value = 1;
                     }
                  }
               }
               else
               {
                  value = 0;
               }
            }
            // ScriptHasErrors always counts as one recognized item, whether or not query is set.
            return qty;
         }      
         
         // Lazily builds the script instance for every other name. If activeUserScript is still
         // null afterwards, the reflection block below is skipped and qty keeps whatever the
         // ExecuteUserScript branch added.
         if (activeUserScript == null) CreateScript(false, false, false);

         // GetAttribute receives name by reference, so every comparison after this line uses the
         // name it leaves behind. The returned attribute is consumed by ExecuteUserScript and by
         // the IsAlive check.
         string attribute = GetAttribute(ref name);

         if (name == "ExecuteUserScript")
         {
            // ExecuteUserScript gets qty by reference along with the current value, so it can both
            // count the request and supply the result; the cast requires it to return a boxed
            // double.
            value = (double)ExecuteUserScript(attribute, typeof(double), query, ref qty, value, false, false);
         }

         // ActualDevice is served only by the string GetValue, so this numeric read never reports
         // it, even if the script has a member of that name.
         if (name != "ActualDevice")
         {
            if (activeUserScript != null)
            {
               // Only public members are visible to these lookups, and names match
               // case-sensitively.
               PropertyInfo pi = activeUserScript.GetType().GetProperty(name);
               if (pi != null)
               {
                  // A property that cannot be read still claims the name: the field and method
                  // branches below are not tried.
                  if (pi.CanRead)
                  {
                     #region Property

                     // Booleans are mapped explicitly to 1 and 0 rather than going through a
                     // TypeConverter.
                     if (pi.PropertyType == typeof(bool))
                     {
                        qty += 1;
                        if (!query)
                        {
                           // A script value of true gives 1.0 and false gives 0.0.
                           value = ((bool)pi.GetValue(activeUserScript, null)) ? 1 : 0;
                        }
                     }
                     else
                     {
                        TypeConverter tc = TypeDescriptor.GetConverter(pi.PropertyType);
                        if ((tc != null) && (tc.CanConvertTo(typeof(double))))
                        {
                           qty += 1;
                           if (!query)
                           {
                              value = Convert.ToDouble(pi.GetValue(activeUserScript, null));
                           }
                        }
                     }

                     #endregion
                  }
               }
               else
               {
                  // Fields are consulted only when no property of that name exists. This branch
                  // mirrors the property branch but has no readability check.
                  FieldInfo fi = activeUserScript.GetType().GetField(name);
                  if (fi != null)
                  {
                     #region Field

                     if (fi.FieldType == typeof(bool))
                     {
                        qty += 1;
                        if (!query)
                        {
                           // The same 1/0 mapping as for a bool property.
                           value = ((bool)fi.GetValue(activeUserScript)) ? 1 : 0;
                        }
                     }
                     else
                     {
                        TypeConverter tc = TypeDescriptor.GetConverter(fi.FieldType);
                        if ((tc != null) && (tc.CanConvertTo(typeof(double))))
                        {
                           qty += 1;
                           if (!query)
                           {
                              value = Convert.ToDouble(fi.GetValue(activeUserScript));
                           }
                        }
                     }

                     #endregion
                  }
                  else
                  {
                     // The empty Type array matches only a public parameterless overload, so
                     // methods that take arguments are ignored here.
                     MethodInfo mi = activeUserScript.GetType().GetMethod(name, new Type[] { });
                     if (mi != null)
                     {
                        #region IsAlive

                        // When the attribute split off the name is IsAlive, the method itself is
                        // not invoked. The script object is asked through IsAlive(name) instead,
                        // so the method only has to exist.
                        if (attribute == "IsAlive")
                        {
                           qty += 1;
                           if (!query)
                           {
                              value = activeUserScript.IsAlive(name) ? 1 : 0;
                           }
                        }

                        #endregion
                        #region Other

                        else
                        {
                           // The method is invoked again on every non-query read; its result is
                           // not cached.
                           if (mi.ReturnType == typeof(bool))
                           {
                              qty += 1;
                              if (!query)
                              {
                                 // Reflection wraps exceptions thrown inside the script in
                                 // TargetInvocationException; it is handed to DebugException and
                                 // then rethrown unchanged, so the caller still sees the failure.
                                 try
                                 {
                                    value = ((bool)mi.Invoke(activeUserScript, new object[] { })) ? 1 : 0;
                                 }
                                 catch (Exception exc)
                                 {
                                    DebugException(exc);
                                    throw;
                                 }
                              }
                           }
                           else
                           {
                              // The same converter gate as for properties; a method whose return
                              // type cannot convert to double is left uncounted.
                              TypeConverter tc = TypeDescriptor.GetConverter(mi.ReturnType);
                              if ((tc != null) && (tc.CanConvertTo(typeof(double))))
                              {
                                 qty += 1;
                                 if (!query)
                                 {
                                    try
                                    {
                                       value = Convert.ToDouble(mi.Invoke(activeUserScript, new object[] { }));
                                    }
                                    catch (Exception exc)
                                    {
                                       DebugException(exc);
                                       throw;
                                    }
                                 }
                              }
                           }
                        }

                        #endregion
                     }
                  }
               }
            }
         }

         // The returned count combines whatever the ExecuteUserScript branch added with the
         // reflection lookup.
         return qty;
      }

      /// <summary>
      /// Array form of the numeric read. Only members whose type is exactly double[] are accepted,
      /// with no conversion, so an int[] or a list of doubles is not counted. Whatever array the
      /// member yields is placed in value directly, and a null member yields null.
      /// </summary>
      public override int GetStream(string name, out double[] value, bool query, bool stored)
      {
         int qty = 0;
         // An empty array rather than null, so callers that ignore the count still get something
         // they can iterate when nothing matched or query is true.
         value = new double[0];

         if (activeUserScript == null) CreateScript(false, false, false);

         string attribute = GetAttribute(ref name);

         if (name == "ExecuteUserScript")
         {
            // The cast requires ExecuteUserScript to return a double[] or null.
            value = (double[])ExecuteUserScript(attribute, typeof(double[]), query, ref qty, value, false, false);
         }
         
         if (activeUserScript != null)
         {
            PropertyInfo pi = activeUserScript.GetType().GetProperty(name);
            if (pi != null)
            {
               // A write-only property still blocks the field and method branches, as in the
               // scalar read.
               if (pi.CanRead)
               {
                  #region Property

                  if (pi.PropertyType == typeof(double[]))
                  {
                     qty += 1;
                     if (!query)
                     {
                        value = (double[])pi.GetValue(activeUserScript, null);
                     }
                  }

                  #endregion
               }
            }
            else
            {
               FieldInfo fi = activeUserScript.GetType().GetField(name);
               if (fi != null)
               {
                  #region Field

                  if (fi.FieldType == typeof(double[]))
                  {
                     qty += 1;
                     if (!query)
                     {
                        value = (double[])fi.GetValue(activeUserScript);
                     }
                  }

                  #endregion
               }
               else
               {
                  // Only a public parameterless overload is found, and invoking it runs script
                  // code on each read.
                  MethodInfo mi = activeUserScript.GetType().GetMethod(name, new Type[] { });
                  if (mi != null)
                  {
                     #region Method

                     if (mi.ReturnType == typeof(double[]))
                     {
                        qty += 1;
                        if (!query)
                        {
                           try
                           {
                              value = (double[])mi.Invoke(activeUserScript, new object[] { });
                           }
                           catch (Exception exc)
                           {
                              DebugException(exc);
                              throw;
                           }
                        }
                     }

                     #endregion
                  }
               }
            }
         }

         return qty;
      }

      /// <summary>
      /// The same resolution as the double[] stream read, but only for members of exactly string[];
      /// the elements are passed through untouched.
      /// </summary>
      public override int GetStream(string name, out string[] value, bool query, bool stored)
      {
         int qty = 0;
         // Empty array as the result for no match or a query, mirroring the double[] overload.
         value = new string[0];

         if (activeUserScript == null) CreateScript(false, false, false);

         string attribute = GetAttribute(ref name);

         if (name == "ExecuteUserScript")
         {
            // The cast requires ExecuteUserScript to return a string[] or null.
            value = (string[])ExecuteUserScript(attribute, typeof(string[]), query, ref qty, value, false, false);
         }
         
         if (activeUserScript != null)
         {
            PropertyInfo pi = activeUserScript.GetType().GetProperty(name);
            if (pi != null)
            {
               if (pi.CanRead)
               {
                  #region Property

                  if (pi.PropertyType == typeof(string[]))
                  {
                     qty += 1;
                     if (!query)
                     {
                        value = (string[])pi.GetValue(activeUserScript, null);
                     }
                  }

                  #endregion
               }
            }
            else
            {
               FieldInfo fi = activeUserScript.GetType().GetField(name);
               if (fi != null)
               {
                  #region Field

                  if (fi.FieldType == typeof(string[]))
                  {
                     qty += 1;
                     if (!query)
                     {
                        value = (string[])fi.GetValue(activeUserScript);
                     }
                  }

                  #endregion
               }
               else
               {
                  MethodInfo mi = activeUserScript.GetType().GetMethod(name, new Type[] { });
                  if (mi != null)
                  {
                     #region Method

                     // Only a method returning exactly string[] is counted; other return types
                     // leave qty at 0.
                     if (mi.ReturnType == typeof(string[]))
                     {
                        qty += 1;
                        if (!query)
                        {
                           try
                           {
                              value = (string[])mi.Invoke(activeUserScript, new object[] { });
                           }
                           catch (Exception exc)
                           {
                              DebugException(exc);
                              throw;
                           }
                        }
                     }

                     #endregion
                  }
               }
            }
         }

         return qty;
      }

      /// <summary>
      /// Textual read. Scalars pass a TypeConverter check and are turned into text by
      /// Convert.ToString, while string[] and double[] members are flattened into one string with
      /// "; " after each element. Example: a double[] field holding {1.5, 2} becomes "1.5; 2; ",
      /// trailing separator included. Arrays of other element types are not counted.
      /// </summary>
      public override int GetValue(string name, out string value, bool query, bool stored)
      {
         int qty = 0;
         // The result defaults to an empty string when nothing matches or query is true.
         value = string.Empty;
         if (activeUserScript == null) CreateScript(false, false, false);

         string attribute = GetAttribute(ref name);

         // ExecuteUserScript and ExecuteUserScriptByRef make the same call and differ only in the
         // last flag, which the by-ref form sets to true.
         if (name == "ExecuteUserScript")
         {
            value = (string)ExecuteUserScript(attribute, typeof(string), query, ref qty, value, false, false);
         }
         else if (name == "ExecuteUserScriptByRef")
         {
            value = (string)ExecuteUserScript(attribute, typeof(string), query, ref qty, value, false, true);
         }
         
         // ActualDevice is answered from the card itself and bypasses the script object, even when
         // activeUserScript is null.
         if (name == "ActualDevice")
         {
            qty += 1;
            if (!query)
            {
               value = ActualDevice;
            }
         }
         else
         {
            if (activeUserScript != null)
            {
               PropertyInfo pi = activeUserScript.GetType().GetProperty(name);
               if (pi != null)
               {
                  if (pi.CanRead)
                  {
                     #region Property

                     // The base TypeConverter already reports conversion to string, so this gate
                     // accepts nearly every non-array type.
                     if (!pi.PropertyType.IsArray)
                     {
                        TypeConverter tc = TypeDescriptor.GetConverter(pi.PropertyType);
                        if ((tc != null) && (tc.CanConvertTo(typeof(string))))
                        {
                           qty += 1;
                           if (!query)
                           {
                              // Convert.ToString returns an empty string for a null member value.
                              value = Convert.ToString(pi.GetValue(activeUserScript, null));
                           }
                        }
                     }
                     else
                     {
                        if (pi.PropertyType == typeof(string[]))
                        {
                           qty += 1;
                           if (!query)
                           {
                              string[] strings = (string[])pi.GetValue(activeUserScript, null);
                              StringBuilder sb = new StringBuilder();
                              // Each element is followed by "; ", including the last, so {"a",
                              // "b"} becomes "a; b; ", and an empty array gives an empty string.
                              foreach (string str in strings)
                              {
                                 sb.Append(str);
                                 sb.Append("; ");
                              }
                              value = sb.ToString();
                           }
                        }
                        else if (pi.PropertyType == typeof(double[]))
                        {
                           qty += 1;
                           if (!query)
                           {
                              double[] doubles = (double[])pi.GetValue(activeUserScript, null);
                              StringBuilder sb = new StringBuilder();
                              foreach (double dbl in doubles)
                              {
                                 // Append(double) formats with the current culture, so the decimal
                                 // separator in the result follows the machine's settings.
                                 sb.Append(dbl);
                                 sb.Append("; ");
                              }
                              value = sb.ToString();
                           }
                        }
                     }

                     #endregion
                  }
               }
               else
               {
                  FieldInfo fi = activeUserScript.GetType().GetField(name);
                  if (fi != null)
                  {
                     #region Field

                     // Fields follow the same scalar-or-array split as properties.
                     if (!fi.FieldType.IsArray)
                     {
                        TypeConverter tc = TypeDescriptor.GetConverter(fi.FieldType);
                        if ((tc != null) && (tc.CanConvertTo(typeof(string))))
                        {
                           qty += 1;
                           if (!query)
                           {
                              value = Convert.ToString(fi.GetValue(activeUserScript));
                           }
                        }
                     }
                     else
                     {
                        if (fi.FieldType == typeof(string[]))
                        {
                           qty += 1;
                           if (!query)
                           {
                              string[] strings = (string[])fi.GetValue(activeUserScript);
                              StringBuilder sb = new StringBuilder();
                              foreach (string str in strings)
                              {
                                 sb.Append(str);
                                 sb.Append("; ");
                              }
                              value = sb.ToString();
                           }
                        }
                        else if (fi.FieldType == typeof(double[]))
                        {
                           qty += 1;
                           if (!query)
                           {
                              double[] doubles = (double[])fi.GetValue(activeUserScript);
                              StringBuilder sb = new StringBuilder();
                              foreach (double dbl in doubles)
                              {
                                 sb.Append(dbl);
                                 sb.Append("; ");
                              }
                              value = sb.ToString();
                           }
                        }
                     }

                     #endregion
                  }
                  else
                  {
                     MethodInfo mi = activeUserScript.GetType().GetMethod(name, new Type[] { });
                     if (mi != null)
                     {
                        #region Method

                        // Void methods are never counted for a string read, since there is no
                        // result to turn into text.
                        if (mi.ReturnType != typeof(void))
                        {
                           if (!mi.ReturnType.IsArray)
                           {
                              TypeConverter tc = TypeDescriptor.GetConverter(mi.ReturnType);
                              if ((tc != null) && (tc.CanConvertTo(typeof(string))))
                              {
                                 qty += 1;
                                 if (!query)
                                 {
                                    try
                                    {
                                       // A failure inside the invoked method is logged through
                                       // DebugException and rethrown.
                                       value = Convert.ToString(mi.Invoke(activeUserScript, new object[] { }));
                                    }
                                    catch (Exception exc)
                                    {
                                       DebugException(exc);
                                       throw;
                                    }
                                 }
                              }
                           }
                           else
                           {
                              if (mi.ReturnType == typeof(string[]))
                              {
                                 qty += 1;
                                 if (!query)
                                 {
                                    // The method runs on every read and its array is flattened in
                                    // the same way as for properties.
                                    string[] strings = (string[])mi.Invoke(activeUserScript, new object[] { });
                                    StringBuilder sb = new StringBuilder();
                                    foreach (string str in strings)
                                    {
                                       sb.Append(str);
                                       sb.Append("; ");
                                    }
                                    value = sb.ToString();
                                 }
                              }
                              else if (mi.ReturnType == typeof(double[]))
                              {
                                 qty += 1;
                                 if (!query)
                                 {
                                    double[] doubles = (double[])mi.Invoke(activeUserScript, new object[] { });
                                    StringBuilder sb = new StringBuilder();
                                    foreach (double dbl in doubles)
                                    {
                                       sb.Append(dbl);
                                       sb.Append("; ");
                                    }
                                    value = sb.ToString();
                                 }
                              }
                           }
                        }

                        #endregion
                     }
                  }
               }
            }
            else
            {
               // Without a script instance, GetMethods and GetProperties are still recognized and
               // answer with an empty string, so the caller gets a count of 1 for them.
               switch (name)
               {
                  case "GetMethods":
                  case "GetProperties":
                     qty += 1;
                     if (!query)
                     {
                        value = string.Empty;
                     }
                     break;
               }
            }
         }
         return qty;
      }

      /// <summary>
      /// Textual write: the string is converted to the target type before it is stored. Properties
      /// need CanWrite, fields have no such check, and both must be non-array types whose converter
      /// accepts string input. If neither exists, public methods taking one string, one double or
      /// one int are tried in that order. Example: "42" written to an int property goes through the
      /// int converter and stores 42.
      /// </summary>
      public override int SetValue(string name, string value, bool query, bool store)
      {
         int qty = 0;
         if (activeUserScript == null) CreateScript(false, false, false);

         string attribute = GetAttribute(ref name);

         // ExecuteUserScript runs with the asynchronous flag false and ExecuteUserScriptAsync with
         // it true; both pass the raw value string along.
         if (name == "ExecuteUserScript")
         {
            ExecuteUserScript(attribute, value, null, query, ref qty, null, false, false);
         }
         else if (name == "ExecuteUserScriptAsync")
         {
            ExecuteUserScript(attribute, value, null, query, ref qty, null, true, false);
         }         
         
         // ActualDevice is written straight to the card, and the script object is not touched.
         if (name == "ActualDevice")
         {
            qty += 1;
            if (!query)
            {
               ActualDevice = value;
            }
         }
         else
         {
            if (activeUserScript != null)
            {
               PropertyInfo pi = activeUserScript.GetType().GetProperty(name);
               if (pi != null)
               {
                  // A read-only property claims the name without being counted, so a field or
                  // method of the same name is not tried.
                  if (pi.CanWrite)
                  {
                     #region Property

                     if (!pi.PropertyType.IsArray)
                     {
                        TypeConverter tc = TypeDescriptor.GetConverter(pi.PropertyType);
                        if ((tc != null) && (tc.CanConvertFrom(typeof(string))))
                        {
                           qty += 1;
                           if (!query)
                           {
                              // ConvertFromString may throw for text the target type cannot parse,
                              // and that exception is not caught here.
                              object convertedValue = tc.ConvertFromString(value);
                              pi.SetValue(activeUserScript, convertedValue, null);
                           }
                        }
                     }

                     #endregion
                  }
               }
               else
               {
                  FieldInfo fi = activeUserScript.GetType().GetField(name);
                  if (fi != null)
                  {
                     #region Field

                     // Array fields are never written through this string overload; SetStream
                     // handles them.
                     if (!fi.FieldType.IsArray)
                     {
                        TypeConverter tc = TypeDescriptor.GetConverter(fi.FieldType);
                        if ((tc != null) && (tc.CanConvertFrom(typeof(string))))
                        {
                           qty += 1;
                           if (!query)
                           {
                              object convertedValue = tc.ConvertFromString(value);

                              fi.SetValue(activeUserScript, convertedValue);
                           }
                        }
                     }

                     #endregion
                  }
                  else
                  {
                     // Method setters are matched by exact parameter type. A string overload is
                     // found first and receives the text verbatim, with no conversion check.
                     MethodInfo mi = activeUserScript.GetType().GetMethod(name, new Type[] { typeof(string) });
                     if (mi != null)
                     {
                        #region Method

                        qty += 1;
                        if (!query)
                        {
                           try
                           {
                              mi.Invoke(activeUserScript, new object[] { value });
                           }
                           catch (Exception exc)
                           {
                              DebugException(exc);
                              throw;
                           }
                        }

                        #endregion
                     }
                     else
                     {
                        #region Method(double)

                        mi = activeUserScript.GetType().GetMethod(name, new Type[] { typeof(double) });
                        if (mi != null)
                        {
                           qty += 1;
                           if (!query)
                           {
                              try
                              {
                                 mi.Invoke(activeUserScript, new object[] { Convert.ToDouble(value) });
                              }
                              catch (Exception exc)
                              {
                                 DebugException(exc);
                                 throw;
                              }
                           }
                        }
                        else
                        {
                           // The last fallback. Convert.ToInt32 accepts only whole numbers: "7"
                           // gives 7, while "7.5" throws FormatException, which is logged and
                           // rethrown.
                           mi = activeUserScript.GetType().GetMethod(name, new Type[] { typeof(int) });
                           if (mi != null)
                           {
                              qty += 1;
                              if (!query)
                              {
                                 try
                                 {
                                    mi.Invoke(activeUserScript, new object[] { Convert.ToInt32(value) });
                                 }
                                 catch (Exception exc)
                                 {
                                    DebugException(exc);
                                    throw;
                                 }
                              }
                           }
                        }

                        #endregion
                     }
                  }
               }
            }
         }
         // 0 means no member accepted the name; query calls return the same count a real write
         // would.
         return qty;
      }

      /// <summary>
      /// Array write. The target must be a property or field of exactly double[], or a public
      /// method taking a single double[]; no conversion is attempted. There is no GetAttribute step
      /// here, so name is used exactly as given.
      /// </summary>
      public override int SetStream(string name, double[] value, bool query, bool store)
      {
         int qty = 0;

         if (activeUserScript == null) CreateScript(false, false, false);
         
         // If creating the script left no instance, nothing is counted and 0 is returned.
         if (activeUserScript != null)
         {
            PropertyInfo pi = activeUserScript.GetType().GetProperty(name);
            if (pi != null)
            {
               if (pi.CanWrite)
               {
                  #region Property

                  if (pi.PropertyType == typeof(double[]))
                  {
                     qty += 1;
                     if (!query)
                     {
                        // Arrays are reference types, so the script holds the caller's array
                        // object, and later changes to it by the caller are visible to the script.
                        pi.SetValue(activeUserScript, value, null);
                     }
                  }

                  #endregion
               }
            }
            else
            {
               FieldInfo fi = activeUserScript.GetType().GetField(name);
               if (fi != null)
               {
                  #region Field

                  if (fi.FieldType == typeof(double[]))
                  {
                     qty += 1;
                     if (!query)
                     {
                        fi.SetValue(activeUserScript, value);
                     }
                  }

                  #endregion
               }
               else
               {
                  // Only an overload with exactly one double[] parameter matches.
                  MethodInfo mi = activeUserScript.GetType().GetMethod(name, new Type[] { typeof(double[]) });
                  if (mi != null)
                  {
                     #region Method

                     qty += 1;
                     if (!query)
                     {
                        try
                        {
                           mi.Invoke(activeUserScript, new object[] { value });
                        }
                        catch (Exception exc)
                        {
                           DebugException(exc);
                           throw;
                        }
                     }

                     #endregion
                  }
               }
            }
         }
         return qty;
      }

      /// <summary>
      /// The string[] twin of the double[] stream write, with the same exact-type rule and the same
      /// lookup order.
      /// </summary>
      public override int SetStream(string name, string[] value, bool query, bool store)
      {
         int qty = 0;
         if (activeUserScript == null) CreateScript(false, false, false);
         
         if (activeUserScript != null)
         {
            PropertyInfo pi = activeUserScript.GetType().GetProperty(name);
            if (pi != null)
            {
               if (pi.CanWrite)
               {
                  #region Property

                  if (pi.PropertyType == typeof(string[]))
                  {
                     qty += 1;
                     if (!query)
                     {
                        pi.SetValue(activeUserScript, value, null);
                     }
                  }

                  #endregion
               }
            }
            else
            {
               FieldInfo fi = activeUserScript.GetType().GetField(name);
               if (fi != null)
               {
                  #region Field

                  if (fi.FieldType == typeof(string[]))
                  {
                     qty += 1;
                     if (!query)
                     {
                        fi.SetValue(activeUserScript, value);
                     }
                  }

                  #endregion
               }
               else
               {
                  // Only an overload with exactly one string[] parameter matches.
                  MethodInfo mi = activeUserScript.GetType().GetMethod(name, new Type[] { typeof(string[]) });
                  if (mi != null)
                  {
                     #region Method

                     qty += 1;
                     if (!query)
                     {
                        try
                        {
                           mi.Invoke(activeUserScript, new object[] { value });
                        }
                        catch (Exception exc)
                        {
                           DebugException(exc);
                           throw;
                        }
                     }

                     #endregion
                  }
               }
            }
         }
         return qty;
      }

      #endregion

      #region Scripting

      #region AddCode

      /// <summary>
      /// Entry point for a trace-box line: its Tag must hold a Designer.FunctionType and its Text
      /// becomes the code snippet. Lines without a Tag are ignored, and a Tag of any other type
      /// makes the unboxing cast throw InvalidCastException.
      /// </summary>
      public void AddCode(TraceBoxMessage traceLine, string rootFormTitle)
      {
         if (traceLine.Tag != null)
         {
            Designer.FunctionType tag = (Designer.FunctionType)traceLine.Tag;
            string text = traceLine.Text;

            this.AddCode(rootFormTitle, tag, text);
         }
      }

      /// <summary>
      /// Each function kind follows the same steps: show the script panel, look for the snippet in
      /// every project editor, otherwise take the editor whose tab title equals rootFormTitle,
      /// otherwise create a new tab. Code that is found is selected by JumpToCode. Otherwise
      /// ConvertOldScript runs on the chosen editor and a generated stub goes into a region named
      /// after rootFormTitle. Kinds not listed in the switch do nothing.
      /// </summary>
      public void AddCode(string rootFormTitle, Designer.FunctionType functionType, string codeText)
      {
         SyntaxEdit projectTextEditor = null;
         bool existInCode = false;
         bool existInTab = false;

         switch (functionType)
         {
            case Designer.FunctionType.RemoteEvent:
               #region RemoteEvent

               Show(mainForm.DockPanel); // Force Script-Panel to show (Maybe a script doesnt exist yet!)

               #region Script already open?

               // addProjectTextEditors and addProjecTitels are parallel lists indexed together;
               // the first editor whose text contains the handler wins.
               for (int i = 0; i < this.addProjectTextEditors.Count; i++)
               {
                  // "()" is removed before searching, so a stub already written with its (object
                  // sender, EventArgs e) parameters is still found by name.
                  if (this.GetSyntaxEditorTextSafe(this.addProjectTextEditors[i]).Contains(codeText.Replace("()", string.Empty)))
                  {
                     projectTextEditor = this.addProjectTextEditors[i];
                     existInCode = true;
                     break;
                  }
               }

               #endregion
               #region Change or add tab
               
               if (!existInCode)
               {
                  // This loop does not stop at the first match, so if two tabs share the title,
                  // the last one is used.
                  for (int i = 0; i < this.addProjectTextEditors.Count; i++)
                  {
                     if (this.addProjecTitels[i] == rootFormTitle)
                     {
                        projectTextEditor = this.addProjectTextEditors[i];
                        existInTab = true;
                     }
                  }
                  if (!existInTab)
                  {
                     // The new tab's editor is taken from the Tag of the object AddProjectTab
                     // returns. The title and an empty text entry are appended together, so
                     // AddTabs and AddText keep matching indices.
                     projectTextEditor = (SyntaxEdit)this.AddProjectTab(rootFormTitle).Tag;

                     this.scriptEngineOptions.AddTabs.Add(rootFormTitle);
                     this.scriptEngineOptions.AddText.Add(string.Empty);
                  }
               }

               #endregion

               if (existInCode)
               {
                  #region Script already open

                  // When the handler already exists anywhere, no tab is created or changed; the
                  // editor is only moved to it.
                  JumpToCode(projectTextEditor, codeText.Replace("()", string.Empty));

                  #endregion
               }
               else
               {                 
                  #region Script does not exist

                  // ConvertOldScript is applied to the target editor before every stub insertion,
                  // here and in every other kind.
                  this.ConvertOldScript(projectTextEditor, false);

                  // Example: codeText "public void Button1_Click()" is searched as "public void
                  // Button1_Click", gets the signature "public void Button1_Click(object sender,
                  // EventArgs e)", and its body logs Debug("Event Button1_Click() raised").
                  string funcName = codeText.Replace("()", "(object sender, EventArgs e)");                  
                  this.AddCode(projectTextEditor, "      " + funcName + System.Environment.NewLine +
                                                          "      {" + System.Environment.NewLine +
                                                          "         Debug(\"" + codeText.Replace("public void ", "Event ") + " raised\");" + System.Environment.NewLine +
                                                          "      }", rootFormTitle);

                  #endregion
               }

               #endregion
               break;
            case Designer.FunctionType.SetValue:
               #region SetValue

               Show(mainForm.DockPanel); // Force Script-Panel to show (Maybe a script doesnt exist yet!)

               // The name is the text between the first and second double quote in codeText; a
               // snippet without any double quote makes the index 1 access throw
               // IndexOutOfRangeException. Example: a snippet containing "Lamp" in quotes yields
               // "public void Set_Lamp()".
               string setMethodName = "public void Set_" + codeText.Split('"')[1] + "()";

               #region Script already open?

               for (int i = 0; i < this.addProjectTextEditors.Count; i++)
               {
                  // Unlike the event case, the whole snippet is searched, so only an exact textual
                  // copy of the call counts as existing code.
                  if (this.GetSyntaxEditorTextSafe(this.addProjectTextEditors[i]).Contains(codeText))
                  {
                     projectTextEditor = this.addProjectTextEditors[i];
                     existInCode = true;
                     break;
                  }
               }

               #endregion
               #region Change or add tab
               
               if (!existInCode)
               {
                  for (int i = 0; i < this.addProjectTextEditors.Count; i++)
                  {
                     if (this.addProjecTitels[i] == rootFormTitle)
                     {
                        projectTextEditor = this.addProjectTextEditors[i];
                        existInTab = true;
                     }
                  }
                  if (!existInTab)
                  {
                     projectTextEditor = (SyntaxEdit)this.AddProjectTab(rootFormTitle).Tag;

                     this.scriptEngineOptions.AddTabs.Add(rootFormTitle);
                     this.scriptEngineOptions.AddText.Add(string.Empty);
                  }
               }

               #endregion               

               if (existInCode)
               {
                  #region Script already open

                  JumpToCode(projectTextEditor, codeText);

                  #endregion
               }
               else
               {
                  #region Script does not exist

                  this.ConvertOldScript(projectTextEditor, false);
                  // The snippet becomes the single statement of the stub, ending with a semicolon.
                  this.AddCode(projectTextEditor, "      " + setMethodName + System.Environment.NewLine +
                                                          "      {" + System.Environment.NewLine +
                                                          "         " + codeText + ";" + System.Environment.NewLine +
                                                          "      }", rootFormTitle);

                  #endregion
               }

               #endregion
               break;
            case Designer.FunctionType.Script1Node:
               #region Script1Node

               Show(mainForm.DockPanel); // Force Script-Panel to show (Maybe a script doesnt exist yet!)

               #region Script already open?

               for (int i = 0; i < this.addProjectTextEditors.Count; i++)
               {
                  // Node handlers are recognized by "public void " plus the name, the same prefix
                  // the stub below writes.
                  if (this.GetSyntaxEditorTextSafe(this.addProjectTextEditors[i]).Contains("public void " + codeText))
                  {
                     projectTextEditor = this.addProjectTextEditors[i];
                     existInCode = true;
                     break;
                  }
               }

               #endregion
               #region Change or add tab
               
               if (!existInCode)
               {
                  for (int i = 0; i < this.addProjectTextEditors.Count; i++)
                  {
                     if (this.addProjecTitels[i] == rootFormTitle)
                     {
                        projectTextEditor = this.addProjectTextEditors[i];
                        existInTab = true;
                     }
                  }
                  if (!existInTab)
                  {
                     projectTextEditor = (SyntaxEdit)this.AddProjectTab(rootFormTitle).Tag;

                     this.scriptEngineOptions.AddTabs.Add(rootFormTitle);
                     this.scriptEngineOptions.AddText.Add(string.Empty);
                  }
               }

               #endregion

               if (existInCode)
               {
                  #region Script already open

                  JumpToCode(projectTextEditor, "public void " + codeText);

                  #endregion
               }
               else
               {
                  #region Script does not exist

                  this.ConvertOldScript(projectTextEditor, false);

                  // The generated body is a starting point that inverts Input1, and the parameter
                  // type ties the method to a one-input node.
                  this.AddCode(projectTextEditor, "      public void " + codeText + "(LORREVEX.Framework.LogicDesigner.Script1Node node)" + System.Environment.NewLine +
                                                          "      {" + System.Environment.NewLine +
                                                          "          node.Output = !node.Input1;" + System.Environment.NewLine +
                                                          "      }", rootFormTitle);

                  #endregion
               }

               #endregion
               break;
            case Designer.FunctionType.Script2Node:
               #region Script2Node

               Show(mainForm.DockPanel); // Force Script-Panel to show (Maybe a script doesnt exist yet!)

               #region Script already open?

               for (int i = 0; i < this.addProjectTextEditors.Count; i++)
               {
                  // The same recognition rule as for one-input nodes.
                  if (this.GetSyntaxEditorTextSafe(this.addProjectTextEditors[i]).Contains("public void " + codeText))
                  {
                     projectTextEditor = this.addProjectTextEditors[i];
                     existInCode = true;
                     break;
                  }
               }

               #endregion
               #region Change or add tab
               
               if (!existInCode)
               {
                  for (int i = 0; i < this.addProjectTextEditors.Count; i++)
                  {
                     if (this.addProjecTitels[i] == rootFormTitle)
                     {
                        projectTextEditor = this.addProjectTextEditors[i];
                        existInTab = true;
                     }
                  }
                  if (!existInTab)
                  {
                     projectTextEditor = (SyntaxEdit)this.AddProjectTab(rootFormTitle).Tag;

                     this.scriptEngineOptions.AddTabs.Add(rootFormTitle);
                     this.scriptEngineOptions.AddText.Add(string.Empty);
                  }
               }

               #endregion

               if (existInCode)
               {
                  #region Script already open

                  JumpToCode(projectTextEditor, "public void " + codeText);

                  #endregion
               }
               else
               {
                  #region Script does not exist

                  this.ConvertOldScript(projectTextEditor, false);

                  // The default body ANDs both inputs.
                  this.AddCode(projectTextEditor, "      public void " + codeText + "(LORREVEX.Framework.LogicDesigner.Script2Node node)" + System.Environment.NewLine +
                                                          "      {" + System.Environment.NewLine +
                                                          "          node.Output = node.Input1 && node.Input2;" + System.Environment.NewLine +
                                                          "      }", rootFormTitle);

                  #endregion
               }

               #endregion
               break;
            case Designer.FunctionType.Script4Node:
               #region Script4Node

               Show(mainForm.DockPanel); // Force Script-Panel to show (Maybe a script doesnt exist yet!)

               #region Script already open?

               for (int i = 0; i < this.addProjectTextEditors.Count; i++)
               {
                  if (this.GetSyntaxEditorTextSafe(this.addProjectTextEditors[i]).Contains("public void " + codeText))
                  {
                     projectTextEditor = this.addProjectTextEditors[i];
                     existInCode = true;
                     break;
                  }
               }

               #endregion
               #region Change or add tab
               
               if (!existInCode)
               {
                  for (int i = 0; i < this.addProjectTextEditors.Count; i++)
                  {
                     if (this.addProjecTitels[i] == rootFormTitle)
                     {
                        projectTextEditor = this.addProjectTextEditors[i];
                        existInTab = true;
                     }
                  }
                  if (!existInTab)
                  {
                     projectTextEditor = (SyntaxEdit)this.AddProjectTab(rootFormTitle).Tag;

                     this.scriptEngineOptions.AddTabs.Add(rootFormTitle);
                     this.scriptEngineOptions.AddText.Add(string.Empty);
                  }
               }

               #endregion

               if (existInCode)
               {
                  #region Script already open

                  JumpToCode(projectTextEditor, "public void " + codeText);

                  #endregion
               }
               else
               {
                  #region Script does not exist

                  this.ConvertOldScript(projectTextEditor, false);

                  // The default body ANDs all four inputs.
                  this.AddCode(projectTextEditor, "      public void " + codeText + "(LORREVEX.Framework.LogicDesigner.Script4Node node)" + System.Environment.NewLine +
                                                          "      {" + System.Environment.NewLine +
                                                          "          node.Output = node.Input1 && node.Input2 && node.Input3 && node.Input4;" + System.Environment.NewLine +
                                                          "      }", rootFormTitle);

                  #endregion
               }

               #endregion
               break;
            case Designer.FunctionType.SetEvent:
               #region SetEvent

               Show(mainForm.DockPanel); // Force Script-Panel to show (Maybe a script doesnt exist yet!)

               // The same quote-based name extraction as in the SetValue case, with the Raise_
               // prefix.
               string raiseMethodName = "public void Raise_" + codeText.Split('"')[1] + "()";

               #region Script already open?

               for (int i = 0; i < this.addProjectTextEditors.Count; i++)
               {
                  if (this.GetSyntaxEditorTextSafe(this.addProjectTextEditors[i]).Contains(codeText))
                  {
                     projectTextEditor = this.addProjectTextEditors[i];
                     existInCode = true;
                     break;
                  }
               }

               #endregion
               #region Change or add tab
               
               if (!existInCode)
               {
                  for (int i = 0; i < this.addProjectTextEditors.Count; i++)
                  {
                     if (this.addProjecTitels[i] == rootFormTitle)
                     {
                        projectTextEditor = this.addProjectTextEditors[i];
                        existInTab = true;
                     }
                  }
                  if (!existInTab)
                  {
                     projectTextEditor = (SyntaxEdit)this.AddProjectTab(rootFormTitle).Tag;

                     this.scriptEngineOptions.AddTabs.Add(rootFormTitle);
                     this.scriptEngineOptions.AddText.Add(string.Empty);
                  }
               }

               #endregion               

               if (existInCode)
               {
                  #region Script already open

                  // Re-adding the same event call only selects the existing occurrence.
                  JumpToCode(projectTextEditor, codeText);

                  #endregion
               }
               else
               {
                  #region Script does not exist

                  this.ConvertOldScript(projectTextEditor, false);

                  this.AddCode(projectTextEditor, "      " + raiseMethodName + System.Environment.NewLine +
                                                          "      {" + System.Environment.NewLine +
                                                          "         " + codeText + ";" + System.Environment.NewLine +
                                                          "      }", rootFormTitle);

                  #endregion
               }

               #endregion
               break;
            case Designer.FunctionType.GetValue:
               #region GetValue

               Show(mainForm.DockPanel); // Force Script-Panel to show (Maybe a script doesnt exist yet!)

               // Quote-based extraction with the Get_ prefix; the stub passes the snippet to
               // Debug(...).
               string getMethodName = "public void Get_" + codeText.Split('"')[1] + "()";

               #region Script already open?

               for (int i = 0; i < this.addProjectTextEditors.Count; i++)
               {
                  if (this.GetSyntaxEditorTextSafe(this.addProjectTextEditors[i]).Contains(codeText))
                  {
                     projectTextEditor = this.addProjectTextEditors[i];
                     existInCode = true;
                     break;
                  }
               }

               #endregion
               #region Change or add tab
               
               if (!existInCode)
               {
                  for (int i = 0; i < this.addProjectTextEditors.Count; i++)
                  {
                     if (this.addProjecTitels[i] == rootFormTitle)
                     {
                        projectTextEditor = this.addProjectTextEditors[i];
                        existInTab = true;
                     }
                  }
                  if (!existInTab)
                  {
                     projectTextEditor = (SyntaxEdit)this.AddProjectTab(rootFormTitle).Tag;

                     this.scriptEngineOptions.AddTabs.Add(rootFormTitle);
                     this.scriptEngineOptions.AddText.Add(string.Empty);
                  }
               }

               #endregion

               if (existInCode)
               {
                  #region Script already open

                  JumpToCode(projectTextEditor, codeText);

                  #endregion
               }
               else
               {
                  #region Script does not exist

                  this.ConvertOldScript(projectTextEditor, false);

                  // The read expression is wrapped as the argument of Debug, so the stub outputs
                  // the value rather than storing it.
                  this.AddCode(projectTextEditor, "      " + getMethodName + System.Environment.NewLine +
                                                          "      {" + System.Environment.NewLine +
                                                          "         Debug(" + codeText + ");" + System.Environment.NewLine +
                                                          "      }", rootFormTitle);

                  #endregion
               }

               #endregion
               break;
         }
      }

      /// <summary>
      /// Jump to the proper location within the existing script
      /// </summary>
      private void JumpToCode(SyntaxEdit projectTextEditor, string code)
      {
         ((DockForm)projectTextEditor.Parent).Show(this.dockPanel);

         // The editor's parent must be a DockForm. Showing it in dockPanel brings the tab forward
         // before focus is set and the search runs over all text, collapsed regions included.
         if (projectTextEditor.CanFocus) projectTextEditor.Focus();

         // Search for code text
         projectTextEditor.Find(code, SearchOptions.EntireScope | SearchOptions.SearchHiddenText);
      }

      /// <summary>
      /// Add the code text to an existing script
      /// </summary>
      private void AddCode(SyntaxEdit projectTextEditor, string code, string rootFormTitle)
      {
         ((DockForm)projectTextEditor.Parent).Show(this.dockPanel);

         // There are two insertion paths: if a region for rootFormTitle already exists, the code
         // goes in at the caret the search leaves there; otherwise a new region holding the code
         // is created after the opening brace of class UserScript.
         if (projectTextEditor.CanFocus) projectTextEditor.Focus();

         // if rootform region exists, insert text into that region
         if (projectTextEditor.Find("#region " + rootFormTitle, SearchOptions.EntireScope | SearchOptions.SearchHiddenText | SearchOptions.SilentSearch))
         {
            // A zero-length selection means the inserted text is not applied over the found
            // "#region" text.
            projectTextEditor.Selection.SelectionLength = 0;
            // Two line breaks separate the new method from the text before it.
            projectTextEditor.InsertBlock(Environment.NewLine);
            projectTextEditor.InsertBlock(Environment.NewLine);

            // The code is added to the existing region without reformatting, unlike the new-region
            // path.
            projectTextEditor.InsertBlock(code); // insert function call            
         }
         else
         {
            // userScreenControlsLine holds the line of the UserScreenControls region, or -1 if it
            // is absent. The line is recorded before text is inserted so it can be collapsed again
            // afterwards.
            int userScreenControlsLine = -1;
            // UserScreenControls is located only to remember its outline and collapse it again
            // later; no code is placed inside it.
            if (projectTextEditor.Find("#region UserScreenControls", SearchOptions.EntireScope | SearchOptions.SearchHiddenText | SearchOptions.SilentSearch))
            {
               userScreenControlsLine = projectTextEditor.Position.Y;
               projectTextEditor.Find("#endregion UserScreenControls", SearchOptions.EntireScope | SearchOptions.SearchHiddenText | SearchOptions.SilentSearch);
            }

            // Proceed to script begin, and insert new rootform
            projectTextEditor.Find("class UserScript", SearchOptions.SearchHiddenText | SearchOptions.SilentSearch);
            // The brace following the class header marks where the new region is inserted.
            projectTextEditor.Find("{", SearchOptions.SearchHiddenText | SearchOptions.SilentSearch);

            projectTextEditor.Selection.SelectionLength = 0;
            projectTextEditor.InsertBlock(Environment.NewLine);
            projectTextEditor.InsertBlock(Environment.NewLine);

            // The region title repeats rootFormTitle, so the first branch of this method finds it
            // on the next call for the same form.
            projectTextEditor.InsertBlock("      #region " + rootFormTitle);            
            projectTextEditor.InsertBlock(Environment.NewLine);
            projectTextEditor.InsertBlock(Environment.NewLine);

            // Inside the new region, the code is surrounded by blank lines.
            projectTextEditor.InsertBlock(code); // insert function call            
            projectTextEditor.InsertBlock(Environment.NewLine);
            projectTextEditor.InsertBlock(Environment.NewLine);

            // The closing marker also carries the title, in the same form as the
            // UserScreenControls end marker searched above.
            projectTextEditor.InsertBlock("      #endregion " + rootFormTitle);
            projectTextEditor.InsertBlock(Environment.NewLine);
            projectTextEditor.InsertBlock(Environment.NewLine);

            ((ITextParsing)projectTextEditor.Source).FormatText(true, true);

            // Inserting above the region would shift its line. userScreenControlsLine is captured
            // before, and insertion happens after the region, so the stored line still points at it.
            if (userScreenControlsLine >= 0)
            {
               // The region is collapsed only if outlining still reports a collapsible block at
               // that line after formatting.
               if (projectTextEditor.Outlining.CanCollapse(userScreenControlsLine))
               {
                  projectTextEditor.Outlining.Collapse(userScreenControlsLine);
               }
            }
         }
      }

      #endregion

      #region Menues

      /// <summary>
      /// Copies by sending Ctrl+C (^c in SendKeys notation) to the control that has focus. Any
      /// failure is logged at Error with the exception and at ErrorTrace with its stack trace, and
      /// is not rethrown.
      /// </summary>
      private void CopyToolStripMenuItemClick(object sender, EventArgs e)
      {
         try
         {
            SendWait("^c", this.copyToolStripMenuItem);
         }
         catch (Exception exc)
         {
            this.Logger.Log(this.GetType().ToString(), LogLevel.Error, exc);
            this.Logger.Log(this.GetType().ToString(), LogLevel.ErrorTrace, exc.StackTrace);
         }
      }

      // helper function to disable the shortcutkeys of the items during
      // the SendWait
      private static void SendWait(string keys, ToolStripMenuItem toolStripMenuItem)
      {
         // Saves the shortcut so it can be restored once the keystroke has been processed.
         Keys shortcutKey = toolStripMenuItem.ShortcutKeys;
         // Clearing the shortcut keeps a simulated keystroke that equals the item's own shortcut
         // from triggering this menu item again.
         toolStripMenuItem.ShortcutKeys = Keys.None;

         // SendWait blocks until the keys have been processed, so the shortcut is restored only
         // after the keystroke has been handled.
         SendKeys.SendWait(keys);

         toolStripMenuItem.ShortcutKeys = shortcutKey;
      }

      #endregion

      #endregion
   }
}
