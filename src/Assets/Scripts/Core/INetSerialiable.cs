using uLink;

namespace Assets.Scripts.Core
{
    /// <summary>
    /// Interface declaring that a class can be serilialized to and deserilezed from a BitStream.
    /// </summary>
    /// <typeparam name="TFilterEnum">The type of flags to be passed in when writing or reading from the stream</typeparam>
    public interface INetSerialiable<TFilterEnum>
    {
        /// <summary>
        /// Writes this object to a stream.
        /// </summary>
        /// <param name="stream">The BitStream to write the object to</param>
        /// <param name="type">The TFilterEnum enum object</param>
        /// <remarks>
        /// This type is used to allow you to write various subsets of the object, as dictated by the filter object. For example, 
        /// say you have an object that has both static and dynamic information in it. When this object is being reloaded from a static location
        /// (lets say being read off the disk), you write all the static information. Then, when the entity containing this object goes into a
        /// dynamic state, you change how you are writing this object such that the only information being written is the dynamic stuff. Then, when
        /// the object is being reloaded from disk again, you can change back to the write all information.
        ///
        /// If this object's state is guaranteed to be consistant, simply change the method such that it ignores the TFilterEnum object and just
        /// writes the enitre object. 
        /// </remarks>
        /// <example>
        /// public enum TestEnum
        /// {
        ///     StaticStuff,
        ///     DynamicStuff
        /// }
        /// 
        /// public void WriteToStream(BitStream stream, TestEnum type)
        /// {
        ///     stream.Write(Name);
        ///     stream.Write(Birthday);
        /// 
        ///     if (type == TestEnum.DynamicStuff)
        ///     {
        ///         stream.Write(LocationX);
        ///         stream.Write(LocationY);
        ///         stream.Write(LocationZ);
        ///     } 
        /// }
        /// 
        /// If your class had a type Human with three properies Name, Birthday, and Location which are
        /// strings and returning new system DateType, this method would write Name and Birthday when the filter is Birthday only, and
        /// will wirte Name, Birthday, and Location wherein Location is dvided into X, Y, Z components if the filter is DynamicStuff only.
        /// </example>
        void WriteToStream(BitStream stream, TFilterEnum type);

        /// <summary>
        /// Reads this object from a stream.
        /// </summary>
        /// <param name="stream">The BitStream to read the object from</param>
        /// <param name="type">The TFilterEnum enum object</param>
        /// <remarks>
        /// This type is used to allow you to read various subsets of the object, as dictated by the filter object. For example, 
        /// say you have an object that has both static and dynamic information in it. When this object is being reloaded from a static location
        /// (lets say being read off the disk), you read all the static information. Then, when the entity containing this object goes into a
        /// dynamic state, you change how you are readin this object such that the only information being read in is the dynamic stuff. Then, when
        /// the object is being reloaded from disk again, you can change back to the read all information.
        /// </remarks>
        /// <example>
        /// public enum TestEnum
        /// {
        ///     StaticStuff,
        ///     DynamicStuff
        /// }
        /// 
        /// public void ReadFromStream(BitStream stream, TestEnum type)
        /// {
        ///     Name = stream.Read[string]();
        ///     Birthday = stream.Read[DateTime]();
        /// 
        ///     if (type == TestEnum.DynamicStuff)
        ///     {
        ///         LocationX = stream.Read[float]();
        ///         LocationY = stream.Read[float]();
        ///         LocationZ = stream.Read[float]();
        ///     } 
        /// }
        /// 
        /// If your class had a type Human with three properies Name, Birthday, and Location which are
        /// strings and returning new system DateType, this method would read Name and Birthday when the filter is Birthday only, and
        /// will read Name, Birthday, and Location wherein Location is dvided into X, Y, Z components if the filter is DynamicStuff only.
        /// </example>
        void ReadFromStream(BitStream stream, TFilterEnum type);
    }
}
