using System.Collections.Generic;
using BrineLia.Common.ExtendedResult;

namespace BrineLia.Storage
{
    /// <summary>
    /// An interface for managing persistance objects
    /// </summary>
    /// <typeparam name="TObject"></typeparam>
    public interface IObjectPersistenceService<TObject>
    {
        /// <summary>
        /// Saves an object in a persitance
        /// </summary>
        /// <param name="objectId"></param>
        /// <param name="object"></param>
        IResult SaveObject(string objectId, TObject @object);

        /// <summary>
        /// Gets an object from a persistance
        /// </summary>
        /// <param name="objectId"></param>
        /// <returns></returns>
        IDataResult<TObject> LoadObject(string objectId);

        /// <summary>
        /// Deletes an object
        /// </summary>
        /// <param name="objectId"></param>
        IResult DeleteObject(string objectId);

        /// <summary>
        /// Loads all objects in a persistance
        /// </summary>
        /// <returns></returns>
        IDataResult<IList<TObject>> LoadAll();
    }
}
