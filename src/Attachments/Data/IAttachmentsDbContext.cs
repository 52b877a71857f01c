using Talrenia.Common.EFCore;
using Talrenia.Common.Models;

namespace Talrenia.Attachments.Data
{
    /// <summary>
    /// Интерфейс контекста базы данных, который позволяет работать с вложениями и их ссылками
    /// </summary>
    public interface IAttachmentsDbContext<TKey> : IDbContext where TKey : struct, IEquatable<TKey>
    {
        /// <summary>
        /// Таблица всех файлов, доступных в сервисе
        /// </summary>
        GenericDbSet<IAttachment<TKey>> Attachment { get; }
        /// <summary>
        /// Таблица со всеми ссылках на файлы, имеющихся в сервисе
        /// </summary>
        GenericDbSet<IAttachmentLink<TKey>> AttachmentLink { get; }
    }
}
