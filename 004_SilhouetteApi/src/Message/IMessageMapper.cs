/*
 * Maps a domain message to a MessageDto. The attribute list is optional and defaults to null.
 */
using System.Collections.Generic;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.Message
{
    public interface IMessageMapper
    {
        MessageDto ToDto(DataAccess.Domain.Message message, List<MessageAttribute> messageAttributes = null);
    }
}
