/*
 * Contract for a handler that processes a list of imported entities.
 */
using System.Collections.Generic;
using VALRELIO.Runtime.DataObject.Entity;

namespace VALRELIO.AppFrame.Common
{
    public interface IImportHandler
    {
        HandleResult Execute(IList<IEntity> entityList, ImportContext context);
    }
}
