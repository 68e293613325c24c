using System.Text;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Nio.Charset;
using RallaLix.Java.Security;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Pdf.Cos.Writer;

/// <summary>
/// Пишет PDF-обновление (incremental update) поверх исходного PDF-бинарника: к исходным
/// байтам дописываются новые/изменённые объекты, свежая таблица перекрёстных ссылок в
/// традиционном формате (§7.5.4 — classic xref: {@code xref}-секции с записями
/// {@code <10-цифр-offset> <5-цифр-gen> n}) плюс trailer со {@code /Prev} и {@code /Root}
/// и {@code startxref}. PDF 32000-1:2008, §7.5.6 (incremental updates), §7.5.4 (cross-reference table).
/// </summary>
public sealed partial class IncrementalUpdateWriter
{
    /// <summary>
    /// Callback тела кастомного объекта: вставляется строго между заголовком
    /// `N G obj\n` и финальным `\nendobj` (см. <see cref="WriteObjectCustom"/>,
    /// PDF 32000-1:2008, §7.3.10).
    /// </summary>
    public interface CustomBodyWriter
    {
        /// <summary>Записать тело объекта (только тело, без обёртки obj/endobj).</summary>
        void Write(COSWriter writer);
    }

    private static readonly Charset US_ASCII = Charset.ForName("US-ASCII");

    private static readonly SecureRandom randomGen = new SecureRandom();

    /// <summary>Исходный файл, к которому дописывается обновление.</summary>
    private readonly sbyte[] originalBytes;

    /// <summary>Разобранный исходный документ.</summary>
    private readonly COSDocument document;

    /// <summary>Результирующий байтовый поток: исходные байты + дописываемые объекты.</summary>
    private readonly ByteArrayOutputStream bytes;

    /// <summary>Сериализатор, пишет прямо в <see cref="bytes"/> без копий.</summary>
    private readonly COSWriter writer;

    /// <summary>
    /// Смещения записанных объектов в результирующем потоке, в порядке записи.
    /// </summary>
    private readonly Map<COSObjectKey, long?> offsetsByKey;

    /// <summary>Следующий номер объекта для выдачи. Старт: highestObjectNumber + 1.</summary>
    private long nextNumber;

    /// <summary>После Finish() запись больше невозможна.</summary>
    private bool finished;

    /// <summary>
    /// Создаёт обновление поверх исходных байтов документа.
    /// </summary>
    public IncrementalUpdateWriter(sbyte[] originalBytes, COSDocument document)
    {
        this.originalBytes = originalBytes;
        this.document = document;
        bytes = new ByteArrayOutputStream(originalBytes.Length + 8192);
        // The original bytes go in first, so every later bytes.Size() is an absolute file offset,
        // which xref entries and startxref need; a line end follows so the update never starts on
        // the source's %%EOF line.
        bytes.Write(originalBytes, 0, originalBytes.Length);
        bytes.Write('\n');
        writer = new COSWriter(bytes);
        // Numbering continues after the source's highest object number, so new objects never reuse
        // an existing number.
        nextNumber = document.GetHighestObjectNumber() + 1;
        // Writing the same key again replaces its offset, so the xref points at the last copy. The
        // table sorts keys, so write order does not matter there.
        offsetsByKey = new LinkedHashMap<COSObjectKey, long?>();
    }

    /// <summary>
    /// Выдать новый ключ (N = nextNumber, G = 0); ключи уникальны в рамках обновления.
    /// </summary>
    public COSObjectKey AllocateKey()
    {
        return new COSObjectKey(nextNumber++, 0);
    }

    public void AssignNewKey(COSBase obj)
    {
        obj.SetKey(AllocateKey());
    }

    public COSWriter Writer()
    {
        return writer;
    }

    public int Position()
    {
        return bytes.Size();
    }

    /// <summary>
    /// Записать объект под его индирект-ключом, запомнив смещение. Объект без ключа — ошибка.
    /// </summary>
    public void WriteObject(COSBase obj)
    {
        // преконд: ключ назначен
        COSObjectKey key = obj.GetKey();
        if (key == null)
        {
            throw new COSWriteException("При записи обновления у объекта нет индирект-ключа");
        }

        // Taken before the header, so the offset points at the "N G obj" line, as the xref entry
        // requires.
        offsetsByKey.Put(key, (long)bytes.Size());
        writer.WriteIndirectObject(key, obj);
    }

    /// <summary>
    /// Кастомная запись объекта: заголовок
    /// <c>N G obj\n</c>, делегат тела, затем {@code \nendobj}. Смещение объекта запоминается
    /// перед записью, как у <see cref="WriteObject"/>.
    /// PDF 32000-1:2008, §7.3.10.
    /// </summary>
    public void WriteObjectCustom(COSObjectKey key, CustomBodyWriter bodyWriter)
    {
        offsetsByKey.Put(key, (long)bytes.Size());
        writer.WriteAscii(key.GetNumber() + " " + key.GetGeneration() + " obj\n");
        bodyWriter.Write(writer);
        writer.WriteAscii("\nendobj\n");
    }

    /// <summary>
    /// Завершение обновления: свежая классическая таблица xref (секции `first count\n` и
    /// запись на каждый объект), trailer по PDF 32000-1:2008, §7.5.5 (/Root — из каталога,
    /// /Info — из старого trailer, /ID — первая строка существующая или новая, вторая новая),
    /// /Size — следующий свободный номер и /Prev на старый startxref.
    /// </summary>
    public sbyte[] Finish()
    {
        // преконд: не finished
        if (finished)
        {
            throw new COSWriteException("Обновление уже завершено");
        }

        // Set before the checks below, so a Finish that throws still leaves the writer finished,
        // and a second call fails here.
        finished = true;
        // преконд: есть изменения
        if (offsetsByKey.IsEmpty())
        {
            throw new COSWriteException("Обновление пусто: нечего дописывать");
        }

        long? prevOffset = ReadStartXrefOffset(originalBytes);
        if (prevOffset == null)
        {
            throw new COSWriteException("В исходном PDF не найден startxref — не на чём дописывать обновление");
        }

        COSDictionary catalog = document.GetCatalog();
        // преконд: каталог жил в исходном документе
        if (catalog == null || catalog.GetKey() == null)
        {
            throw new COSWriteException("У исходного документа потерян каталог (/Root)");
        }

        // смещение новой таблицы xref
        long xrefPosition = bytes.Size();
        WriteClassicXrefTable();
        COSDictionary trailer = new COSDictionary();
        // One past the highest number handed out so far, counting the source's numbers.
        trailer.SetInt(COSName.SIZE, nextNumber);
        trailer.SetItem(COSName.ROOT, catalog);
        COSBase info = document.GetTrailer().GetItem(COSName.INFO);
        if (info != null)
        {
            trailer.SetItem(COSName.INFO, info);
        }

        // Links this section to the previous xref, so objects not rewritten here are still found
        // there.
        trailer.SetInt(COSName.PREV, prevOffset.Value);
        trailer.SetItem(COSName.ID, GetOrCreateId());
        writer.WriteAscii("trailer\n");
        writer.WriteTrailerDictionary(trailer);
        writer.WriteAscii("\nstartxref\n" + xrefPosition + "\n%%EOF\n");
        return bytes.ToByteArray();
    }

    /// <summary>
    /// Следующий свободный номер объекта.
    /// </summary>
    public long NextObjectNumber()
    {
        return nextNumber;
    }

    /// <summary>
    /// Секции по непрерывной нумерации: объекты в порядке возрастания номеров, каждая секция —
    /// {@code first count\n} и запись {@code offset gen n} на объект. Смещения — из {@link #offsetsByKey}.
    /// </summary>
    private void WriteClassicXrefTable()
    {
        List<COSObjectKey> keys = new ArrayList<COSObjectKey>(offsetsByKey.KeySet());
        Collections.Sort(keys);
        writer.WriteAscii("xref\n");
        int index = 0;
        // Each section covers a run of consecutive numbers. Example: objects 10, 11, 12 and 15
        // give "10 3" with three entries, then "15 1" with one.
        while (index < keys.Size())
        {
            int sectionStart = index;
            long first = keys.Get(index).GetNumber();
            index++;
            while (index < keys.Size() && keys.Get(index).GetNumber() == keys.Get(index - 1).GetNumber() + 1)
            {
                index++;
            }

            int count = index - sectionStart;
            writer.WriteAscii(first + " " + count + "\n");
            for (int i = sectionStart; i < sectionStart + count; i++)
            {
                COSObjectKey key = keys.Get(i);
                long offset = offsetsByKey.Get(key).Value;
                writer.WriteAscii(JString.Format("%010d %05d n \n", offset, key.GetGeneration()));
            }
        }
    }

    /// <summary>
    /// Последний абсолютный offset xref-секции в исходном PDF (цифры после последнего
    /// ключевого слова {@code startxref}). Берётся последнее вхождение — предыдущие
    /// обновления доступны через /Prev. null — маркер или число не найдены.
    /// </summary>
    private static long? ReadStartXrefOffset(sbyte[] original)
    {
        sbyte[] marker = JString.GetBytes("startxref", US_ASCII);
        // Searching backward finds the last startxref, which belongs to the newest revision
        // already in the file.
        int at = LastIndexOf(original, marker, original.Length);
        // нет маркера
        if (at < 0)
        {
            return null;
        }

        int start = at + marker.Length;
        // рядом EOL/пробелы — не digits
        while (start < original.Length && IsEolOrBlank(original[start]))
        {
            start++;
        }

        // числа нет — битый служебный блок
        int digitStart = start;
        while (start < original.Length && original[start] >= '0' && original[start] <= '9')
        {
            start++;
        }

        if (start == digitStart)
        {
            return null;
        }

        // A digit run too long for a long, such as twenty digits, fails to parse and yields null,
        // like a missing number.
        try
        {
            return JLong.ParseLong(JString.NewString(original, digitStart, start - digitStart, US_ASCII));
        }
        catch (NumberFormatException ignored)
        {
            return null;
        }
    }

    private static bool IsEolOrBlank(sbyte b)
    {
        // These six bytes are the PDF white-space characters.
        return b == ' ' || b == '\t' || b == '\r' || b == '\n' || b == '\f' || b == '\0';
    }

    private static int LastIndexOf(sbyte[] haystack, sbyte[] needle, int from)
    {
        for (int i = JMath.Min(from, haystack.Length) - needle.Length; i >= 0; i--)
        {
            bool match = true;
            for (int j = 0; j < needle.Length; j++)
            {
                if (haystack[i + j] != needle[j])
                {
                    match = false;
                    break;
                }
            }

            if (match)
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// /ID: первая строка — из исходного trailer, если там есть байт-строка, иначе свежие
    /// 16 байт; вторая строка — всегда свежие 16 байт. Обе строки пишутся в hex-форме.
    /// </summary>
    private COSArray GetOrCreateId()
    {
        COSArray existing = null;
        COSBase item = document.GetTrailer().GetItem(COSName.ID);
        if (item is COSArray)
        {
            existing = (COSArray)item;
        }

        // The first ID string is kept from the original so the file keeps its identity across
        // updates. The second is fresh on every Finish and marks this revision.
        sbyte[] first = existing != null && existing.Size() > 0 && existing.GetObject(0) is COSString
            ? ((COSString)existing.GetObject(0)).GetBytes()
            : RandomBytes(16);
        sbyte[] second = RandomBytes(16);
        COSString idFirst = new COSString(first);
        // Hex form keeps random bytes such as parentheses, backslashes or control codes out of a
        // literal string.
        idFirst.SetForceHexForm(true);
        COSString idSecond = new COSString(second);
        idSecond.SetForceHexForm(true);
        COSArray result = new COSArray();
        result.Add(idFirst);
        result.Add(idSecond);
        return result;
    }

    private static sbyte[] RandomBytes(int length)
    {
        sbyte[] bytes = new sbyte[length];
        randomGen.NextBytes(bytes);
        return bytes;
    }
}
