namespace Atom.Core.Data;
/// <summary>
/// Represent an 2 Axis object virtually
/// </summary>
public class DataPoint
{
    /// <summary>
    /// The argument of the DataPoint
    /// </summary>
    private readonly object _argument;
    /// <summary>
    /// The value of the DataPoint
    /// </summary>
    private readonly double _value;
    /// <summary>
    /// Constructor
    /// </summary>
    public DataPoint(object argument, double value)
    {
        _argument = argument;
        _value = value;
    }
    /// <summary>
    /// The argument
    /// </summary>
    public object Argument { get { return _argument; } }
    /// <summary>
    /// The value 
    /// </summary>
    public double Value { get { return _value; } }
}
