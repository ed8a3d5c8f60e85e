/*
 * ZOI protocol variant: reading an RLBK4 specialization only sets the ZOI type and a fixed
 * regulation number and builds pages, and writing one stores just the variation, type and
 * regulation. It adds no RLBK4 pages of its own and, outside evaluation mode, appends two fixed
 * hints after the base hints.
 */
using System.Collections.Generic;
using NORDELIX;
using NORDELIX.Params;

namespace NORDELIX.DORREVAN.ZOI
{
    public class Protocol : Base.Protocol
    {
        public Protocol(Base.Data data, Base.Device device)
            : base(data, device)
        {
        }

        public override void ConvertFrom_RLBK4(DL.Specialization.RLBK4 spec)
        {
            Init(Base.Variation.RLBK4);

            data.Typ = TestType.ZOI;
            data.Vorschrift = 322;

            FillPages();
        }

        public override bool ConvertTo_RLBK4(DL.Specialization.RLBK4 spec)
        {
            try
            {
                spec.Reset();

                spec.Variante = DL.Specialization.Variation.RLBK4;
                spec.Typ = DL.Specialization.TestTypeRLBK4.ZOI;
                // Pruefvorschrift is cast to byte to fit Verfahren.
                spec.Verfahren = (byte)Pruefvorschrift;

                return true;
            }
            catch
            {
                return false;
            }
        }

        protected override void AddPagesRLBK4()
        {
        }

        protected override void ErmittleHinweise(List<Base.TestHint> hints)
        {
            base.ErmittleHinweise(hints);

            // The two ZOI hints are skipped once the protocol is in evaluation mode.
            if (this.data.Variante != Base.Variation.Auswertung)
            {
                hints.Add(new Base.TestHint { Detail = Localization.Text(IDS.ZOI_Hinweis1, true, "") });
                hints.Add(new Base.TestHint { Detail = Localization.Text(IDS.ZOI_Hinweis2, true, "") });
            }
        }

        public override void ParamFunc(ParamArgs args)
        {
            base.ParamFunc(args);
        }
    }
}
