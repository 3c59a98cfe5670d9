using System;

namespace ZENSANIA.Sessions
{
    /// <summary>
    /// The caller's session, handed in through Application.Instance.
    /// </summary>
    public interface ISession
    {
        Guid ID { get; }

        object DataSet { get; }
    }
}
