using RallaLix.Java.Util;
using RallaLix.Java.Util.Concurrent;
using RallaLix.Java.Util.Concurrent.Atomic;

namespace RallaLix.Engine.Pdf.Cos.Util;

/// <summary>
/// Клонирует объекты из исходного {@link COSDocument} в целевой: выдаёт свежие ключи в
/// целевом документе и рекурсивно глубоко копирует граф объектов, сохраняя общие и
/// циклические ссылки через кэш уже импортированных ключей. См. PDF 32000-1:2008, §7.3.10.
/// </summary>
public sealed partial class COSObjectImporter
{
    private readonly AtomicLong nextKey;
    private readonly COSDocument target;
    private readonly ConcurrentHashMap<COSDocument, ConcurrentHashMap<COSObjectKey, COSObject>> targetByKeyDoc;

    public COSObjectImporter(COSDocument target)
    {
        // One cache per source document, because equal keys from different sources are different
        // objects.
        targetByKeyDoc = new ConcurrentHashMap<COSDocument, ConcurrentHashMap<COSObjectKey, COSObject>>();
        this.target = target;
        // New keys start past the target's highest number and always have generation 0.
        nextKey = new AtomicLong(target.GetHighestObjectNumber() + 1);
    }

    /// <summary>Возвращает документ, в который производится импорт (target).</summary>
    public COSDocument GetTarget()
    {
        return target;
    }

    /// <summary>
    /// Глубоко копирует значение в целевой документ; индирект-ссылки импортируются под новыми ключами.
    /// </summary>
    public COSBase ImportValue(COSDocument sourceDoc, COSBase value)
    {
        if (value == null)
        {
            return null;
        }

        // PDF 32000-1:2008, §7.3.10: indirect references are dereferenced through sourceDoc
        if (value is COSObject)
        {
            return ImportIndirect(sourceDoc, (COSObject)value);
        }

        // Direct dictionaries, arrays and streams are copied in place and get no new key.
        return ImportResolved(sourceDoc, value);
    }

    /// <summary>
    /// Импортирует индирект-объект: при первом обращении выдаёт новый ключ в target и
    /// кладёт туда глубокую копию разрешённого объекта; повторно возвращает ту же ссылку.
    /// </summary>
    public COSObject ImportIndirect(COSDocument sourceDoc, COSObject sourceRef)
    {
        COSObjectKey sourceKey = sourceRef.GetIndirectKey();
        ConcurrentHashMap<COSObjectKey, COSObject> map = GetOrCreateMap(sourceDoc);
        // флаг: ссылка выделена этим вызовом
        bool[] first = new bool[1];
        // The target reference enters the cache before the object is copied. A cycle that leads
        // back here during the copy finds it and returns the reference instead of recursing.
        COSObject result = map.ComputeIfAbsent(sourceKey, k =>
        {
            first[0] = true;
            long n = nextKey.GetAndIncrement();
            COSObjectKey newKey = new COSObjectKey(n, 0);
            return new COSObject(target, newKey);
        });
        // не первый — уже закэшированный, клон не нужен
        if (!first[0])
        {
            return result;
        }

        // Only the call that created the entry fills in the object. Later calls get the same
        // reference, so a shared object is copied once.
        COSBase resolved = ImportResolved(sourceDoc, sourceRef.Resolve());
        target.SetObject(result.GetIndirectKey(), resolved);
        return result;
    }

    /// <summary>
    /// Размещает значение в target под новым ключом и возвращает ссылку на него.
    /// </summary>
    public COSObject Allocate(COSBase value)
    {
        long n = nextKey.GetAndIncrement();
        COSObjectKey newKey = new COSObjectKey(n, 0);
        target.SetObject(newKey, value);
        return new COSObject(target, newKey, value);
    }

    /// <summary>
    /// Заранее регистрирует соответствие исходного ключа уже существующей ссылке в target.
    /// </summary>
    public void PreRegister(COSDocument sourceDoc, COSObjectKey sourceKey, COSObject targetRef)
    {
        // Later imports of sourceKey return targetRef and never copy the source object. An
        // existing mapping is replaced.
        GetOrCreateMap(sourceDoc).Put(sourceKey, targetRef);
    }

    /// <summary>
    /// Импортирован ли уже объект с ключом sourceKey.
    /// </summary>
    public bool IsImported(COSDocument sourceDoc, COSObjectKey sourceKey)
    {
        Map<COSObjectKey, COSObject> map = targetByKeyDoc.Get(sourceDoc);
        return map != null && map.ContainsKey(sourceKey);
    }

    /// <summary>
    /// Возвращает ссылку на уже импортированный объект или null.
    /// </summary>
    public COSObject GetImported(COSDocument sourceDoc, COSObjectKey sourceKey)
    {
        Map<COSObjectKey, COSObject> map = targetByKeyDoc.Get(sourceDoc);
        if (map == null)
        {
            return null;
        }

        return map.Get(sourceKey);
    }

    private ConcurrentHashMap<COSObjectKey, COSObject> GetOrCreateMap(COSDocument doc)
    {
        return targetByKeyDoc.ComputeIfAbsent(doc, d => new ConcurrentHashMap<COSObjectKey, COSObject>());
    }

    /// <summary>
    /// Always returns a fresh deep-copied structure — no source references.
    /// </summary>
    private COSBase ImportResolved(COSDocument sourceDoc, COSBase resolved)
    {
        if (resolved is COSStream)
        {
            COSStream src = (COSStream)resolved;
            COSStream dst = new COSStream();
            DeepCopyDictionary(sourceDoc, src, dst);
            // Dictionary entries are imported first. The raw bytes are set as they are, without
            // decoding.
            dst.SetRawData(src.GetRawData());
            return dst;
        }

        if (resolved is COSDictionary)
        {
            COSDictionary dict = new COSDictionary();
            DeepCopyDictionary(sourceDoc, (COSDictionary)resolved, dict);
            return dict;
        }

        if (resolved is COSArray)
        {
            COSArray array = new COSArray();
            foreach (COSBase item in (COSArray)resolved)
            {
                array.Add(ImportValue(sourceDoc, item));
            }

            return array;
        }

        // COSString, COSNumber, COSBoolean, COSName, COSNull — immutable, as-is.
        return resolved;
    }

    private void DeepCopyDictionary(COSDocument sourceDoc, COSDictionary src, COSDictionary dst)
    {
        foreach (Map.Entry<COSName, COSBase> entry in src.EntrySet())
        {
            dst.SetItem(entry.GetKey(), ImportValue(sourceDoc, entry.GetValue()));
        }
    }
}
