using System.Collections.Generic;

/// <summary>
/// One func element of a skill: its id, type and parameter lists.
/// </summary>
public struct _FuncParam
{
	public string id;
	public string type;
	public Dictionary<string, string[]> param;
}
