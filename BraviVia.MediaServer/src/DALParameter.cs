/*
 * Holds one named query parameter for the data access layer: name, value, DbType, size and
 * direction. Each constructor sets only the parts it is given, and the rest keep their defaults:
 * String type, size 0 and Input direction.
 */
using System;
using System.Data;

namespace BraviVia.MediaServer {
public class DALParameter {

	public DALParameter(string pName, object pValue) {
		name = pName;
		_value = pValue;
	}

	public DALParameter(string pName, DbType pType, object pValue) {
		name = pName;
		_value = pValue;
		type = pType;
	}

	public DALParameter(string pName, DbType pType, ParameterDirection pDirection, object pValue) {
		name = pName;
		_value = pValue;
		type = pType;
		direction = pDirection;
	}

	public DALParameter(string pName, DbType pType, int pSize, object pValue) {
		name = pName;
		_value = pValue;
		type = pType;
		size = pSize;
	}

	public DALParameter(string pName, DbType pType, int pSize, ParameterDirection pDirection, object pValue) {
		name = pName;
		_value = pValue;
		type = pType;
		size = pSize;
		direction = pDirection;
	}

	/// <summary>
	/// This has no initializer, so it holds whatever value was passed to the constructor, null
	/// included.
	/// </summary>
	private object _value;
	public object Value {
		get { return _value; }
		set { _value = value; }
	}

	private string name = "";
	public string Name {
		get { return name; }
		set { name = value; }
	}

	private int size = 0;
	public int Size {
		get { return size; }
		set { size = value; }
	}

	private ParameterDirection direction = ParameterDirection.Input;
	public ParameterDirection Direction {
		get { return direction; }
		set { direction = value; }
	}

	
	private DbType type = DbType.String;
	public DbType Type {
		get { return type; }
		set { type = value; }
	}


} // class

} // namespace
