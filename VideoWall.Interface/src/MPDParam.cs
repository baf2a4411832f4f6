using System;

namespace VideoWall
{
  /// <summary>
  /// Encapsulates a parameter that may be submitted to the device during 
  /// media connection
  /// </summary>
	[Serializable]
  public struct MPDParam
  {
    // The name of the parameter
    public string Name;

    // The value of the parameter
    public string Value;

    // The type of the parameter - maybe String, Int, whatever
    public string Type;

		/// <summary>
		/// Constructor for MPDParam
		/// </summary>
		/// <param name="name">name of the parameter</param>
		/// <param name="value">value of the parameter</param>
		/// <param name="type">type of the parameter</param>
    public MPDParam(string name, string value, string type)
    {
      Name = name;
      Value = value;
      Type = type;
    }

		/// <summary>
		/// Constructor parsing a line of the form [name]=[type]:[value]
		/// </summary>
		/// <param name="line">the parameter line</param>
    public MPDParam(string line)
    {
      // The line is trimmed first, so leading and trailing whitespace never ends up in the name or
      // the value.
      line = line.Trim();
      // Splitting at the first '=' only lets the value contain '='. For example, "url=String:a=b"
      // gives the name "url", the type "String" and the value "a=b".
      string [] parts = line.Split(new Char[] { '=' }, 2);
      if (parts.Length != 2)
      {
        throw (new ArgumentException("Not a well formatted parameter string. Format should be: [name]=[type]:[value]"));
      }
      Name = parts[0].Trim();
      string[] vparts = parts[1].Split(new Char[] { ':' }, 2);
      if (vparts.Length != 2)
      {
        throw (new ArgumentException("Not a well formatted parameter string. Format should be: [name]=[type]:[value]"));
      }
      Type = vparts[0].Trim();
      Value = vparts[1].Trim();

    }
  }
}
