using System.Runtime.Serialization;

namespace Atom.Core;
/// <summary>
/// Represent a couple of an Id and an Integer. It is useful when you want to store 2 info in a single property like TreeListNode is
/// </summary>
[Serializable]
[DataContract]
public class CoupleGuidInt : IComparable
{
    /// <summary>
    /// The integer value
    /// </summary>
    [DataMember(Order = 2, Name = nameof(Integer))]
    private readonly int _integer;
    /// <summary>
    /// The Id value
    /// </summary>
    [DataMember(Order = 1, Name = nameof(Id))]
    private readonly Guid _id;
    /// <summary>
    /// Default constructor
    /// </summary>
    public CoupleGuidInt()
    {
    }
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="id">The Guid identifier</param>
    /// <param name="integer">The integer value</param>
    public CoupleGuidInt(Guid id, int integer)
    {
        _id = new Guid(id.ToByteArray());
        _integer = integer;
    }
    /// <summary>
    /// Get the integer value
    /// </summary>
    public int Integer
    {
        get { return _integer; }
    }
    /// <summary>
    /// Get identifier
    /// </summary>
    public Guid Id
    {
        get { return _id; }
    }
    /// <summary>
    /// Override default implementation of ToString
    /// </summary>
    /// <returns>String representing the instance</returns>
    public override string ToString()
    {
        return _integer.ToString();
    }
    /// <summary>
    /// Implement default comparaison between 2 coupleGuidInt
    /// </summary>
    /// <param name="obj">The CoupleGuidInt object to compare</param>
    /// <returns>1 if self is greater than obj else -1 or 0</returns>
    public int CompareTo(object obj)
    {
        CoupleGuidInt other = (CoupleGuidInt)obj;
        return _integer.CompareTo(other._integer);
    }
}
