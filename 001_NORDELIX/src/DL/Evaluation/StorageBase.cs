/*
 * StorageBase sets out how parameters, channels, chapters, headlines and annotations are loaded,
 * saved and bulk-inserted, with do-nothing virtual methods. A bulk insert runs
 * PrepareInsert(reset), then any Insert calls, then FinishInsert. Both wrappers work in the order
 * chapters, channels, headlines, annotations. SimpleStorage keeps everything in memory, stores
 * copies on save, and on load either copies into the caller's objects or merges stored items into
 * the caller's lists through their Update methods, steered by LoadArgs.
 */
using System;
using NORDELIX.DL.Evaluation.Channels;
using NORDELIX.DL.Evaluation.Chart;

namespace NORDELIX.DL.Evaluation
{
    public class LoadArgs
    {
        /// <summary>
        /// Reset makes the base Load methods clear the target list first, and Replace is passed on
        /// only to ChannelList.Update. Insert and Update are origin masks passed to the lists'
        /// Update methods.
        /// </summary>
        public Boolean Reset;
        public Boolean Replace;
        public Origin Insert = Origin.Calculated | Origin.Linked;
        public Origin Update = Origin.All;
    }

    public class StorageBase
    {
        public StorageBase()
        {

        }
        public virtual void Reset()
        {
        }

        /// <summary>
        /// Overrides of the individual Prepare methods run through this wrapper; PrepareInsert must
        /// come before the Insert calls and FinishInsert after them.
        /// </summary>
        public virtual void PrepareInsert(bool reset)
        {
            PrepareInsertChapters(reset);
            PrepareInsertChannels(reset);
            PrepareInsertHeadLines(reset);
            PrepareInsertAnnotations(reset);
        }

        public virtual void FinishInsert()
        {
            FinishInsertChapters();
            FinishInsertChannels();
            FinishInsertHeadLines();
            FinishInsertAnnotations();
        }

        public virtual void LoadParameters(Parameters Parameters)
        {
            if (Parameters == null) Parameters = new Parameters();
        }

        public virtual void SaveParameters(Parameters Parameters)
        {
        }

        public virtual void LoadChannels(ChannelList Channels, LoadArgs args)
        {
            // A null list is tolerated here through the null-conditional call.
            if (args.Reset) Channels?.Clear();
        }

        public virtual void SaveChannels(ChannelList Channels)
        {
        }

        public virtual void PrepareInsertChannels(Boolean reset)
        {
        }

        public virtual void InsertChannel(Channel channel)
        {
        }

        public virtual void FinishInsertChannels()
        {
        }

        public virtual void LoadChapters(ChapterList Chapters, LoadArgs args)
        {
            if (args.Reset) Chapters?.Clear();
        }

        public virtual void SaveChapters(ChapterList Chapters)
        {
        }

        public virtual void PrepareInsertChapters(Boolean reset)
        {
        }

        public virtual void InsertChapter(Chapter chapter)
        {
        }

        public virtual void FinishInsertChapters()
        {
        }

        /// <summary>
        /// The base storage holds nothing and returns null for every ID.
        /// </summary>
        public virtual Chapter LoadChapter(ID id)
        {
            return null;
        }

        public virtual void SaveChapter(Chapter chapter)
        {
        }

        public virtual void LoadHeadLines(HeadLines headlines)
        {
        }

        public virtual void SaveHeadLines(HeadLines headlines)
        {

        }

        public virtual void PrepareInsertHeadLines(bool reset)
        {

        }

        public virtual void InsertHeadLine(int index, String caption, String text)
        {
        }

        public virtual void FinishInsertHeadLines()
        {
        }

        public virtual void LoadAnnotations(Annotations annotations)
        {
        }

        public virtual void SaveAnnotations(Annotations annotations)
        {
        }

        public virtual void PrepareInsertAnnotations(bool reset)
        {
        }

        public virtual void InsertAnnotation(Annotation annotation)
        {
        }

        public virtual void FinishInsertAnnotations()
        {

        }
    }

    public class SimpleStorage : StorageBase
    {
        Parameters parameters;
        ChannelList channels;
        ChapterList chapters;
        HeadLines headlines;
        Annotations annotations;


        public SimpleStorage()
        {
            Reset();
        }

        public override void Reset()
        {
            // Replaces every store with a new empty instance, so objects handed out earlier are no
            // longer referenced by this storage.
            parameters = new Parameters();
            channels = new ChannelList();
            chapters = new ChapterList();
            headlines = new HeadLines();
            annotations = new Annotations();
        }

        public override void LoadParameters(Parameters Parameters)
        {
            if (Parameters == null) Parameters = new Parameters();
            // Copies the stored values into the caller's object; SaveParameters also copies, so
            // the caller and the storage never share one Parameters instance.
            Parameters.CopyFrom(parameters);
        }

        public override void SaveParameters(Parameters Parameters)
        {
            parameters.CopyFrom(Parameters);
        }

        public override void LoadChannels(ChannelList Channels, LoadArgs args)
        {
            // The base call clears the target when args.Reset is set; then each stored channel is
            // merged through Update with the insert and update masks and the Replace switch.
            base.LoadChannels(Channels, args);

            for (int ix = 0; ix < channels.Count; ix++)
            {
                Channel channel = channels[ix];
                Channels.Update(channel, args.Insert, args.Update, args.Replace);
            }
        }

        public override void SaveChannels(ChannelList Channels)
        {
            channels.Clear();
            for (int ix = 0; ix < Channels.Count; ix++)
                channels.Add(new Channel(Channels[ix]));
        }

        public override void PrepareInsertChannels(bool reset)
        {
            // Without reset, the existing channels stay and InsertChannel merges into them by ID.
            if (reset) channels.Clear();
        }

        public override void InsertChannel(Channel channel)
        {
            if (channel != null)
            {
                // A channel whose ID is already stored is updated in place with CopyFrom(channel,
                // true); otherwise a copy is added. A null channel is ignored.
                var old = channels.FindChannel(channel.ID);
                if (old == null)
                    channels.Add(new Channel(channel));
                else
                    old.CopyFrom(channel, true);
            }
        }

        public override void FinishInsertChannels()
        {
           
        }

        public override void LoadChapters(ChapterList Chapters, LoadArgs args)
        {
            base.LoadChapters(Chapters, args);
            foreach (Chapter chapter in chapters)
                Chapters.Update(chapter, args.Insert, args.Update);
        }

        public override Chapter LoadChapter(ID id)
        {
            // Returns whatever FindChapter yields from the stored list, without copying it here.
            return chapters.FindChapter(id);
        }

        public override void SaveChapters(ChapterList Chapters)
        {
            chapters.Clear();
            for (int ix = 0; ix < Chapters.Count; ix++)
                chapters.Add(new Chapter(Chapters[ix]));
        }

        public override void SaveChapter(Chapter chapter)
        {
            // Upsert by ID: an unknown ID adds a copy, and a known ID is overwritten in place.
            Chapter old = chapters.FindChapter(chapter.ID);
            if (old == null) 
                chapters.Add(new Chapter(chapter));
            else
                old.CopyFrom(chapter);
        }

        public override void PrepareInsertChapters(bool reset)
        {
            // On reset the chapter list is replaced by a new one rather than cleared.
            if (reset) chapters = new ChapterList();
        }

        public override void InsertChapter(Chapter chapter)
        {
            // Unlike InsertChannel, this adds without an ID lookup, so inserting the same chapter
            // twice stores two entries.
            chapters.Add(new Chapter(chapter));
        }

        public override void FinishInsertChapters()
        {
           
        }

        public override void LoadHeadLines(HeadLines headlines)
        {
            base.LoadHeadLines(headlines);
            headlines.CopyFrom(this.headlines);
        }

        public override void SaveHeadLines(HeadLines headlines)
        {
            this.headlines.CopyFrom(headlines);
        }

        public override void PrepareInsertHeadLines(bool reset)
        {
            // A reset or a missing store starts fresh; otherwise the kept headlines are validated
            // before more are set.
            if (reset || headlines == null) headlines = new HeadLines();
            else headlines.Validate();
        }

        public override void InsertHeadLine(int index, String caption, String text)
        {
            // The headline is set by index, so a later call with the same index replaces the
            // earlier caption and text.
            headlines?.SetHeadLine(index, caption, text);
        }

        public override void FinishInsertHeadLines()
        {
        }

        public override void LoadAnnotations(Annotations annotations)
        {
            base.LoadAnnotations(annotations);
            annotations.CopyFrom(this.annotations);
        }

        public override void SaveAnnotations(Annotations annotations)
        {
            this.annotations.CopyFrom(annotations);
        }

        public override void PrepareInsertAnnotations(bool reset)
        {
            // Without reset, inserted annotations are appended to the ones already stored.
            if (reset) annotations.Clear();
        }

        public override void InsertAnnotation(Annotation annotation)
        {
            // The annotation object is added as given; no copy is made here.
            annotations?.Add(annotation);
        }

        public override void FinishInsertAnnotations()
        {
            base.FinishInsertAnnotations();
            // Runs once after all inserts, so FinishInsert must follow the InsertAnnotation calls
            // for the indexes to be validated.
            annotations.ValidateIndexes();
        }
    }
}
