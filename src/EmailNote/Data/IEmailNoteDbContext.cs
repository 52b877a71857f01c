using Talrenia.Common.EFCore;
using Talrenia.Attachments.Data;
using Talrenia.Common.Models;

namespace Talrenia.EmailNote.Data
{
    /// <summary>
    /// Интерфейс контекста базы данных, который позволяет работать с записками
    /// </summary>
    public interface IEmailNoteDbContext<TKey> : IDbContext, IAttachmentsDbContext<TKey> where TKey : struct, IEquatable<TKey>
    {
        /// <summary>
        /// Таблица записок
        /// </summary>
        GenericDbSet<IEmailNote<TKey>> EmailNote { get; }
        /// <summary>
        /// Таблица со всеми ссылками на записки
        /// </summary>
        GenericDbSet<IEmailNoteLink<TKey>> EmailNoteLink { get; }
        /// <summary>
        /// Таблица с шаблонами с каждом типе записок
        /// </summary>
        GenericDbSet<IEmailTemplate<TKey>> EmailTemplate { get; }
        /// <summary>
        /// Таблица с очередью для отправки по записи
        /// </summary>
        GenericDbSet<IEmailQueue<TKey>> EmailQueue { get; }
        /// <summary>
        /// Таблица с настройками пользователей для записок
        /// </summary>
        GenericDbSet<IEmailNoteUserSettings<TKey>> EmailNoteUserSettings { get; }
        /// <summary>
        /// Таблица связей с тегами у записок
        /// </summary>
        GenericDbSet<IEmailNoteTagLink<TKey>> EmailNoteTagLink { get; }
        /// <summary>
        /// Таблица группой приватных записок
        /// </summary>
        GenericDbSet<IEmailNotePrivacyGroups<TKey>> EmailNotePrivacyGroups { get; }
        /// <summary>
        /// Таблица участников группы приватных записок
        /// </summary>
        GenericDbSet<IEmailNotePrivacyGroupsDetail<TKey>> EmailNotePrivacyGroupsDetail { get; }
        /// <summary>
        /// Таблица с кодами тегов записок
        /// </summary>
        GenericDbSet<ICodeEmailNoteTag> CodeEmailNoteTag { get; }
        
        /// <summary>
        /// Таблица с группами тегов записок
        /// </summary>
        GenericDbSet<ISysEmailNoteTagGroup> SysEmailNoteTagGroup { get; }
    }
}
