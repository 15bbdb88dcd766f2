/*
 * Uploads a competition's results from the local TPS model to the WDSF API. SendResult finds the
 * remote competition by its numeric WDSF_Id, optionally clears its participants and officials,
 * registers the judges and chairman through AddOfficials, deletes every couple participant, and
 * then re-adds each local couple by start number with status, marks and rank. A couple with no
 * WDSF id is resolved through person lookups (TryGuessMinId, GetMINFromPartners), which may create
 * a new couple at WDSF. AddOfficials must run before UpdateMarks, because the official ids it
 * stores become the OfficialId of every score. Progress is shown through the Status property,
 * which raises PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.ComponentModel;
using System.Linq;
using TPSModel;
using WDSFResultTransmitter;
using Enumerations = TPSModel.Enumerations;

namespace WDSFResultTransmitter
{
    internal class WDSFResultTransmit : INotifyPropertyChanged
    {
        /// <summary>
        /// Static, so every instance shares one client, and each constructor call replaces it with
        /// one for the newest credentials. The static SaveParticipant also depends on it.
        /// </summary>
        private static Wdsf.Api.Client.Client apiClient;
        /// <summary>
        /// Set by SendResult. GetMINFromPartners reads its Division, so that method depends on
        /// SendResult having loaded the competition first.
        /// </summary>
        private Wdsf.Api.Client.Models.CompetitionDetail _competition;
        /// <summary>
        /// When true, a lookup that leaves several candidates opens a SelectCouple dialog so the
        /// user can pick the person.
        /// </summary>
        private bool _askForAlternatives;
        private string _status;
        /// <summary>
        /// Separator used by TryGuessMinId to split both partners' names out of FirstNameHe.
        /// </summary>
        private string _delimiter;
        /// <summary>
        /// When true, UpdateMarks leaves out the final round and SendResult blanks the rank of
        /// couples whose last round was the final.
        /// </summary>
        private bool _doNotSendFinal;

        /// <summary>
        /// Maps TPS dance codes to WDSF dance names. UpdateMarks indexes it directly, so a code
        /// missing here throws KeyNotFoundException. SendResult's per-couple catch logs that, and
        /// the couple is not updated.
        /// </summary>
        private Dictionary<string, string> translateDanceName;

        public WDSFResultTransmit( string user, string password, bool askForAlternatives,bool donotsendfinal, string delimiter)
        {
            // Always targets the production endpoint, with the given credentials.
            apiClient = new Wdsf.Api.Client.Client(user, password, Wdsf.Api.Client.WdsfEndpoint.Production);

            translateDanceName = new Dictionary<string, string>()
            { {"LW", "WALTZ"},
              {"T", "TANGO" },
              {"WW", "VIENNESE WALTZ" },
              {"SL", "SLOW FOXTROT" },
              {"Q", "QUICKSTEP" },
              {"S", "SAMBA" },
              {"CC", "CHA CHA CHA" },
              {"R", "RUMBA" },
              {"PD", "PASO DOBLE" },
              {"J", "JIVE" },
              {"YN", "SALSA" },
             
            };
            _status = "";
            _askForAlternatives = askForAlternatives;
            _delimiter = delimiter;
            _doNotSendFinal = donotsendfinal;
        }

        #region INotifyPropertyChanged members
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The setter raises PropertyChanged only when the text actually changes, so setting the
        /// same value twice notifies once.
        /// </summary>
        public string Status
        {
            get { return _status; }
            set
            {
                if(_status != value)
                {
                    _status = value;
                    RaiseEvent("Status");
                }
            }
        }

        #endregion
        /// <summary>
        /// Fetches the remote competition and writes it back with status "Closed". A non-numeric
        /// WDSF_Id only logs a warning and makes no API call. A failed update is logged together
        /// with the client's last API message.
        /// </summary>
        public void SetStateClosed(Competition TPScompetition)
        {
            int WdsfId = 0;
            if(!int.TryParse(TPScompetition.WDSF_Id, out WdsfId))
            {
                Logger.Instance.Log(Logger.Level.Warning, TPScompetition.Title + " can not be send to WDSF because Competition Number is not numeric");
                return;
            }
            Wdsf.Api.Client.Models.CompetitionDetail competition = apiClient.GetCompetition(WdsfId);
            competition.Status = "Closed";
            bool ok = apiClient.UpdateCompetition(competition);
            if(!ok)
            {
                Logger.Instance.Log(Logger.Level.Warning, "Could not update State of Competition " + TPScompetition.Title + ": " + apiClient.LastApiMessage);
            }
        }
        /// <summary>
        /// Same flow as SetStateClosed, but writes the status "Processing".
        /// </summary>
        public void SetStateProcessing(Competition TPScompetition)
        {
            int WdsfId = 0;
            if (!int.TryParse(TPScompetition.WDSF_Id, out WdsfId))
            {
                Logger.Instance.Log(Logger.Level.Warning, TPScompetition.Title + " can not be send to WDSF because Competition Number is not numeric");
                return;
            }
            Wdsf.Api.Client.Models.CompetitionDetail competition = apiClient.GetCompetition(WdsfId);
            competition.Status = "Processing";
            bool ok = apiClient.UpdateCompetition(competition);
            if (!ok)
            {
                Logger.Instance.Log(Logger.Level.Warning, "Could not update State of Competition " + TPScompetition.Title + ": " + apiClient.LastApiMessage);
            }
        }
        /// <summary>
        /// Same flow as SetStateClosed, but writes the status "InProgress".
        /// </summary>
        public void SetStateInProgress(Competition TPScompetition)
        {
            int WdsfId = 0;
            if (!int.TryParse(TPScompetition.WDSF_Id, out WdsfId))
            {
                Logger.Instance.Log(Logger.Level.Warning, TPScompetition.Title + " can not be send to WDSF because Competition Number is not numeric");
                return;
            }
            Wdsf.Api.Client.Models.CompetitionDetail competition = apiClient.GetCompetition(WdsfId);
            competition.Status = "InProgress";
            bool ok = apiClient.UpdateCompetition(competition);
            if (!ok)
            {
                Logger.Instance.Log(Logger.Level.Warning, "Could not update State of Competition " + TPScompetition.Title + ": " + apiClient.LastApiMessage);
            }
        }
        /// <summary>
        /// Main transmission. It resolves the remote competition, syncs the officials, wipes the
        /// existing couple participants, and then for each local couple resolves a WDSF couple id,
        /// saves the participant, and sends status, marks and rank. Errors for one couple are
        /// logged and the loop moves on to the next couple.
        /// </summary>
        public void SendResult(Competition TPScompetition, bool deleteAllJudges)
        {

            Status = "Sending Result for " + TPScompetition.Title;

            Logger.Instance.Log(Logger.Level.Info, "Result Transmission started");

            int competitionNumber = 0;
            // Unlike the SetState methods, a non-numeric id here shows a message box. The method
            // then returns before making any API call.
            if (!int.TryParse(TPScompetition.WDSF_Id, out competitionNumber))
            {
                MessageBox.Show("Competition " + TPScompetition.Title + " can not be send to WDSF because Competition Number is not numeric");
                return;
            }
            _competition = apiClient.GetCompetition(competitionNumber);
            Logger.Instance.Log(Logger.Level.Info, string.Format("Registering for competition {0} {1} {2} in {3}-{4} on {5}",
                _competition.CompetitionType, _competition.AgeClass, _competition.Discipline, _competition.Location, _competition.Country, _competition.Date));

            // Only the local copy changes, because SendResult never writes the competition back.
            // The value still matters, since it is passed to TryGuessMinId as the age group for
            // any couple created there.
            if (_competition.AgeClass == "RISING STAR")
                _competition.AgeClass = "ADULT";





            // Save Judges and Chairman
            if (deleteAllJudges)
            {
                // Despite its name, DeleteAllJudges also removes every couple participant, along
                // with the officials.
                DeleteAllJudges(_competition.Id);
            }
            // AddOfficials returns false when WDSF holds an adjudicator whose sign the local
            // judges lack. In that case nothing about couples is sent.
            if (!AddOfficials(_competition, TPScompetition, deleteAllJudges))
                return;

            // Every existing couple participant is deleted, so each run re-registers all couples
            // from scratch under their current start numbers.
            IList<Wdsf.Api.Client.Models.ParticipantCouple> coupleList = apiClient.GetCoupleParticipants(_competition.Id);

            List<Wdsf.Api.Client.Models.ParticipantCoupleDetail> participantCoupleDetails = new List<Wdsf.Api.Client.Models.ParticipantCoupleDetail>();

            foreach (var participantCouple in coupleList)
            {
                apiClient.DeleteCoupleParticipant(participantCouple.Id);
            }

            // Couples are processed in ascending start-number order.
            foreach (var competitor in TPScompetition.Couples.OrderBy(c=>c.Number))
            { 
                Status = "Processing " + competitor.Couple.NiceName;

                // replace - by _ if min is used.
                if (competitor.Couple.MINMan.Contains('-'))
                    competitor.Couple.MinID = competitor.Couple.MINMan.Replace('-', '_');

                // try to guess MinId
                if (competitor.Couple.MinID == "" || competitor.Couple.MinID == "_")
                {
                    // This runs when MinID is empty or just "_". It splits the names and searches
                    // WDSF for both persons, which can set WDSFID or create a couple.
                    TryGuessMinId(competitor.Couple, _competition.AgeClass);
                }
                // A MinID longer than one character that ends in "_", e.g. MINMan "1234-" giving
                // MinID "1234_", takes MINMan itself as the couple id.
                if (competitor.Couple.MinID.Length > 1 && competitor.Couple.MinID.EndsWith("_"))
                {
                    competitor.Couple.WDSFID = competitor.Couple.MINMan;

                }
                else if (competitor.Couple.WDSFID == null &&  competitor.Couple.MinID.Contains("_") && competitor.Couple.MinID.Length > 1)
                {
                    // A MinID with "_" between two parts and no WDSFID yet is resolved from both
                    // partners' MINs by GetMINFromPartners.
                    GetMINFromPartners(competitor.Couple);
                    
                }
                try
                {
                    // A null or empty id means no earlier step could resolve the couple. It is
                    // only logged as a warning and gets no participant entry.
                    if (competitor.Couple.WDSFID != null && competitor.Couple.WDSFID != "")
                    {


                        var existingParticipant = participantCoupleDetails.SingleOrDefault(s => s.StartNumber == competitor.Number);
                        var existingParticipantCouple = participantCoupleDetails.SingleOrDefault(s => s.CoupleId == competitor.Couple.WDSFID);
                        if (existingParticipant == null && existingParticipantCouple != null)
                        {
                            Logger.Instance.Log(Logger.Level.Error, string.Format("Couple seems to be doubled but with different numbers: {0} vs. {1} ({2} vs {3}",
                                competitor.Number, existingParticipantCouple.StartNumber ,competitor.Couple.NiceName , existingParticipantCouple.Name));
                            continue;
                        }
                        if (existingParticipant == null)
                        {

                            string id = competitor.Couple.WDSFID;
                            // Ids without a known prefix get "wdsf-", e.g. "1234" becomes
                            // "wdsf-1234". Ids that already start with "rls-" or "wdsf-" are kept
                            // as they are.
                            if (!id.StartsWith("rls-") && !id.StartsWith("wdsf-"))
                                id = "wdsf-" + id;
                            // SaveParticipant returns null when the API rejects the save, so the
                            // null check that follows covers that failure.
                            Uri participantUri = SaveParticipant(_competition, id, competitor.Number);
                            if (participantUri == null)
                            {
                                Logger.Instance.Log(Logger.Level.Error, string.Format("Could not save Couple {0} with ID {1}, {2}",
                                    competitor.Couple.NiceName, competitor.Couple.WDSFID, apiClient.LastApiMessage));
                            }
                            else
                                Logger.Instance.Log(Logger.Level.Info, "Participant added: " + competitor.Couple.NiceName);
                            // The saved participant is read back from its Uri, so the marks and
                            // rank below are written onto the server's own record.
                            if (participantUri != null)
                                existingParticipant = apiClient.Get<Wdsf.Api.Client.Models.ParticipantCoupleDetail>(participantUri);
                            else
                                existingParticipant = participantCoupleDetails.SingleOrDefault(r => r.CoupleId == competitor.Couple.WDSFID);
                        }
                        if (existingParticipant != null)
                        {
                            // Missing maps to "Noshow" and Excused maps to "Excused", and both are
                            // sent without marks or rank. Any other state is sent as "Present"
                            // with marks and rank.
                            if (competitor.State == Enumerations.CoupleState.Missing)
                            {
                                existingParticipant.Status = "Noshow";
                                Logger.Instance.Log(Logger.Level.Info, "Participant " + competitor.Couple.NiceName + " set to missing");
                            }
                            else if (competitor.State == Enumerations.CoupleState.Excused)
                            {
                                existingParticipant.Status = "Excused";
                                Logger.Instance.Log(Logger.Level.Info, "Participant " + competitor.Couple.NiceName + " set to excused");
                            }
                            else
                            {
                                existingParticipant.Status = "Present";
                                UpdateMarks(existingParticipant, competitor, TPScompetition);
                                // The rank is the lower bound of the shared place, e.g. PlaceFrom
                                // 3 sends "3".
                                existingParticipant.Rank = competitor.PlaceFrom.ToString();
                                // With _doNotSendFinal, a couple whose last round was the final
                                // gets an empty rank, matching the final being left out of its
                                // marks.
                                if (_doNotSendFinal && competitor.LastRound == "F")
                                    existingParticipant.Rank = "";
                            }

                            bool UpdateSucceeded = false;
                            if (existingParticipant != null)
                            {
                                // The whole participant, including the rounds UpdateMarks rebuilt,
                                // is sent in one update call.
                                UpdateSucceeded = apiClient.UpdateCoupleParticipant(existingParticipant);
                            }

                            if (!UpdateSucceeded)
                            {
                                Logger.Instance.Log(Logger.Level.Error, "Could not Update Couple " + competitor.Number + ", Message: " + apiClient.LastApiMessage
                                    + " in competition " + TPScompetition.Title);
                            }
                        }

                    }
                    else
                    {
                        Logger.Instance.Log(Logger.Level.Warning, "No MIN for couple " + competitor.Couple.NiceName + ", please check!");

                    }
                }
                catch (Exception ex)
                {
                    // Any exception while handling one couple is logged, and the loop continues
                    // with the next couple.
                    Logger.Instance.Log(ex);
                }
            }

            Logger.Instance.Log(Logger.Level.Info, "Result Transmission finised");
        }

        /// <summary>
        /// Looks up the man and the woman by their MINs, each of which must match exactly one
        /// person. If both share the same non-null ActiveCoupleId, that id becomes the couple's
        /// WDSFID. Otherwise a new couple is created from the two persons, using the man's country
        /// and age group and the current competition's division. When any lookup or the creation
        /// fails, WDSFID stays as it was.
        /// </summary>
        private void GetMINFromPartners(Couple couple)
        {
            IList<Wdsf.Api.Client.Models.Person> ManList = apiClient.GetPersons(new Dictionary<string, string> {
                                                                                 {"Min" , couple.MINMan} });
            if (ManList.Count != 1)
            {
                Logger.Instance.Log(Logger.Level.Error, string.Format("Could not find Man {0} {1} with MIN {2}", 
                    couple.FirstNameHe, couple.LastNameHe, couple.MINMan));
                return;
            }
            IList<Wdsf.Api.Client.Models.Person> WomanList = apiClient.GetPersons(new Dictionary<string, string> {
                                                                                 {"Min" , couple.MINWoman} });
            if (WomanList.Count != 1)
            {
                Logger.Instance.Log(Logger.Level.Error, string.Format("Could not find Woman {0} {1} with MIN {2}",
                    couple.FirstNameShe, couple.LastNameShe, couple.MINWoman));
                return;
            }
            if(ManList[0].ActiveCoupleId == null)
            {
                // This only logs. The following condition sends the man-without-partner case into
                // couple creation as well.
                Logger.Instance.Log(Logger.Level.Error, string.Format("Man {0} ({1}) has no partner", ManList[0].Name, ManList[0].Min));
            }
            // Persons registered in different couples, or one with no active couple, fall through
            // to creating a new couple.
            if (ManList[0].ActiveCoupleId == null || 
                ManList[0].ActiveCoupleId != WomanList[0].ActiveCoupleId)
            {
                
                Logger.Instance.Log(Logger.Level.Warning, "Couple with Man " + couple.MINMan + " and Woman " + couple.MINWoman + ": both person knwon at WDSF Database but not a valid couple. Couple will be created if possible");
                Wdsf.Api.Client.Models.CoupleDetail newCouple = new Wdsf.Api.Client.Models.CoupleDetail
                {
                    Country = ManList[0].Country,
                    Name = ManList[0].Name + " - " + WomanList[0].Name,
                    Division = _competition.Division,
                    ManMin = ManList[0].Min,
                    WomanMin = WomanList[0].Min,
                    ManMinSpecified = true,
                    WomanMinSpecified = true,
                    Status = "Active",
                    AgeGroup = ManList[0].AgeGroup
                };
                try
                {
                    Uri coupleUri = apiClient.SaveCouple(newCouple);
                    // SaveCouple returns only a location, so the couple is read back to learn the
                    // id WDSF assigned.
                    newCouple = apiClient.Get<Wdsf.Api.Client.Models.CoupleDetail>(coupleUri);
                    Logger.Instance.Log(Logger.Level.Info, string.Format("Couple {0} created.", newCouple.Name));
                    couple.WDSFID = newCouple.Id;

                }
                catch (Exception ex)
                {

                    // On failure WDSFID is not set, so SendResult later logs "No MIN" for this
                    // couple.
                    Logger.Instance.Log(Logger.Level.Error, string.Format("Could not create couple {0} - {1}: {2}, last api message: {3}",
                        couple.LastNameHe, couple.LastNameShe, ex.Message, apiClient.LastApiMessage));
                }
            }
            else
            {
                // Both persons share this active couple id, so it is used directly.
                couple.WDSFID = ManList[0].ActiveCoupleId;

            }
        }

        /// <summary>
        /// Fills in missing surnames, searches WDSF for each partner by name, and uses the shared
        /// active couple when both partners are found in the same one. Otherwise, when both are
        /// found, it creates a new couple with the given age class as its age group. When no person
        /// is found, only an error is logged.
        /// </summary>
        private void TryGuessMinId(Couple couple, string AgeClass)
        {
            // When only FirstNameHe is filled it holds both partners split by _delimiter, e.g.
            // "Anna Bell / Carl Dean" with " / " becomes "Anna Bell" and "Carl Dean". Without the
            // delimiter IndexOf gives -1, and the Substring(0, -1) call throws into the catch,
            // which logs, before either name is changed.
            if(couple.LastNameHe == "" && couple.FirstNameShe == "" && couple.LastNameShe == "")
            {
                try
                {
                    string womanName = couple.FirstNameHe.Substring(couple.FirstNameHe.IndexOf(_delimiter) + _delimiter.Length);
                    couple.FirstNameHe = couple.FirstNameHe.Substring(0, couple.FirstNameHe.IndexOf(_delimiter));
                    couple.FirstNameShe = womanName;
                    couple.FirstNameHe = couple.FirstNameHe.Trim();
                    couple.FirstNameShe = couple.FirstNameShe.Trim();

                }
                catch (Exception)
                {
                    Logger.Instance.Log(Logger.Level.Error, "Could not Parse Name: " + couple.NiceName);
                }
            }
            // The last space splits off the surname, e.g. "Anna Maria Bell" gives first name "Anna
            // Maria" and surname "Bell". A name with no space is logged and left unchanged.
            if(couple.LastNameHe == "")
            {
                int lastSpace = couple.FirstNameHe.LastIndexOf(" ");
                if(lastSpace > -1)
                {
                    couple.LastNameHe = couple.FirstNameHe.Substring(lastSpace + 1);
                    couple.FirstNameHe = couple.FirstNameHe.Substring(0, lastSpace);
                }
                else
                {
                    Logger.Instance.Log(Logger.Level.Error, "Wrong Name Format: " + couple.FirstNameHe);
                }
            }
            if(couple.LastNameShe == "")
            {
                int lastSpace = couple.FirstNameShe.LastIndexOf(" ");
                if (lastSpace > -1)
                {
                    couple.LastNameShe= couple.FirstNameShe.Substring(lastSpace + 1);
                    couple.FirstNameShe = couple.FirstNameShe.Substring(0, lastSpace);
                }
                else
                {
                    Logger.Instance.Log(Logger.Level.Error, "Wrong Name Format: " + couple.FirstNameShe);
                }
            }
            Dictionary<string, string> filters = new Dictionary<string, string>();
            filters.Add("name", couple.FirstNameHe);
            filters.Add("surname", couple.LastNameHe);
            // The search results are narrowed to the first person whose full Name contains both
            // the first name and the surname.
            IList<Wdsf.Api.Client.Models.Person> manList = apiClient.GetPersons(filters);
            Wdsf.Api.Client.Models.Person man = null;
            foreach (var m in manList)
            {
                if (m.Name.Contains(couple.FirstNameHe) && m.Name.Contains(couple.LastNameHe))
                {
                    man = m;
                    break;
                }
            }
            filters.Clear();
            filters.Add("name", couple.FirstNameShe);
            filters.Add("surname", couple.LastNameShe);
            IList<Wdsf.Api.Client.Models.Person> womanList = apiClient.GetPersons(filters);
            Wdsf.Api.Client.Models.Person woman = null;
            foreach (var w in womanList)
            {
                if (w.Name.Contains(couple.FirstNameShe) && w.Name.Contains(couple.LastNameShe))
                {
                    woman = w;
                    break;
                }
            }

            // The dialog opens only when no candidate matched and there are at least two. A single
            // non-matching candidate leaves man null without asking.
            if (man == null && manList.Count > 1 && _askForAlternatives)
            {
                SelectCouple dlg = new SelectCouple(manList, string.Format("{0} {1} ({2} {3})", couple.FirstNameHe, couple.LastNameHe, couple.FirstNameShe, couple.LastNameShe));
                dlg.ShowDialog();
                man = dlg.SelectedPerson;
            }
            if (woman == null && womanList.Count > 1 && _askForAlternatives)
            {
                SelectCouple dlg = new SelectCouple(womanList, string.Format("{0} {1} ({2} {3})", couple.FirstNameShe, couple.LastNameShe, couple.FirstNameHe, couple.LastNameHe));
                dlg.ShowDialog();
                woman = dlg.SelectedPerson;
            }

            if (man == null)
            {
                Logger.Instance.Log(Logger.Level.Error, string.Format("Person {0} {1}, {2} not found", couple.FirstNameHe, couple.LastNameHe, couple.Country));
            }
            if (woman == null)
            {
                Logger.Instance.Log(Logger.Level.Error, string.Format("Person {0} {1}, {2} not found", couple.FirstNameShe, couple.LastNameShe, couple.Country));
            }
            if (man != null && woman != null)
            {
                // When both partners share the same non-null active couple, that couple is reused.
                // The names are replaced by WDSF's full names and the surnames are cleared.
                if (man.ActiveCoupleId == woman.ActiveCoupleId && man.ActiveCoupleId != null && woman.ActiveCoupleId != null)
                {
                    couple.WDSFID = man.ActiveCoupleId;
                    couple.FirstNameHe = man.Name;
                    couple.LastNameHe = "";
                    couple.FirstNameShe = woman.Name;
                    couple.LastNameShe = "";
                    return;
                }
                // Otherwise a new couple is created from the two found persons, with the fixed
                // division "General" and the caller's age class.
                Wdsf.Api.Client.Models.CoupleDetail newCouple = new Wdsf.Api.Client.Models.CoupleDetail
                {
                    Country = man.Country,
                    Name = man.Name + " - " + woman.Name,
                    Division = "General",
                    ManMin = man.Min,
                    WomanMin = woman.Min,
                    ManMinSpecified = true,
                    WomanMinSpecified = true,
                    Status = "Active",
                    AgeGroup = AgeClass
                };
                try
                {
                    Uri coupleUri = apiClient.SaveCouple(newCouple);
                    newCouple = apiClient.Get<Wdsf.Api.Client.Models.CoupleDetail>(coupleUri);
                    couple.WDSFID = newCouple.Id;
                }
                catch (Exception ex)
                {
                    // The inner exception is logged when one exists, followed by the couple's name
                    // so the log shows which couple failed.
                    Logger.Instance.Log(ex.InnerException  ?? ex);
                    Logger.Instance.Log(Logger.Level.Error, couple.NiceName);
                }
            }

        }

        /// <summary>
        /// Sets judge.MIN by searching on first name and surname. A single hit is taken directly.
        /// Otherwise the first exact full-name match is used, and failing that, a dialog opens when
        /// allowed. If none of these succeeds, MIN keeps its old value, which AddOfficials then
        /// reports as "Offical not found".
        /// </summary>
        private void FindOffical(Offical judge)
        {

            Dictionary<string, string> filters = new Dictionary<string, string>();
            filters.Add("name", judge.FirstName);
            filters.Add("surname", judge.LastName);
            IList<Wdsf.Api.Client.Models.Person> personList = apiClient.GetPersons(filters);
            if (personList.Count == 1)
            {
                judge.MIN = personList[0].Min;
                return;
            }
            foreach (var m in personList)
            {
                // This comparison needs an exact match of the local full Name against WDSF's Name.
                if (m.Name == judge.Name)
                {
                    judge.MIN = m.Min;
                    return;
                }
            }

            if (personList.Count > 0 && _askForAlternatives)
            {
                SelectCouple dlg = new SelectCouple(personList, judge.Name);
                dlg.ShowDialog();
                if (dlg.SelectedPerson != null)
                    judge.MIN = dlg.SelectedPerson.Min;
            }
        }

        /// <summary>
        /// Removes every couple participant first and then every official of the competition, so
        /// AddOfficials and SendResult start from an empty competition.
        /// </summary>
        private void DeleteAllJudges(int id)
        {
            // Delete all Couples
            IList<Wdsf.Api.Client.Models.ParticipantCouple> coupleList = apiClient.GetCoupleParticipants(id);

            foreach (var participantCouple in coupleList)
            {
                apiClient.DeleteCoupleParticipant(participantCouple.Id);
            }

            // Delete Officials
            IList<Wdsf.Api.Client.Models.Official> officialList = apiClient.GetOfficials(id);
            foreach (var official in officialList)
            {
                apiClient.DeleteOfficial(official.Id);
            }

        }

        /// <summary>
        /// First pass: remote officials are matched to local ones by sign, and their WDSF Id and
        /// EventId are copied over so they are not saved twice. Second pass: the judges plus the
        /// first "Chairman" are looked up where MIN is 0 and saved where Id is 0. It returns false
        /// only for a remote adjudicator unknown locally. Lookup and save failures are only logged.
        /// </summary>
        private bool AddOfficials(Wdsf.Api.Client.Models.CompetitionDetail competitionDetail, Competition competition, bool oldOfficialsRemoved)
        {
            IList<Wdsf.Api.Client.Models.Official> officals = apiClient.GetOfficials(competitionDetail.Id);
            foreach (var existingOfficial in officals)
            {
                // The list entries lack Task and AdjudicatorChar, so each official's detail is
                // fetched separately.
                Wdsf.Api.Client.Models.OfficialDetail officialDetail = apiClient.GetOfficial(existingOfficial.Id);

                if (officialDetail.Task == "Adjudicator")
                {
                    OfficalWithRole found = competition.Judges.SingleOrDefault(j => j.Offical.Sign == officialDetail.AdjudicatorChar);
                    if (found == null)
                    {
                        MessageBox.Show(string.Format("At the WDSF Database, a Judge with sign {0} is registered but this judge is not available in the TPS data. Please clear all judges by selecting 'Clear data befor sending'.",
                            officialDetail.AdjudicatorChar));
                        return false;
                    }
                    found.Id = officialDetail.Id;
                    found.EventId = officialDetail.CompetitionId;

                }
                else
                {
                    // A non-adjudicator official with no local match is simply skipped.
                    OfficalWithRole found = competition.Officals.SingleOrDefault(of => of.Offical.Sign == officialDetail.AdjudicatorChar);
                    if (found != null)
                    {
                        found.Id = officialDetail.Id;
                        found.EventId = officialDetail.CompetitionId;
                    }
                }

            }
            List<OfficalWithRole> officialsToAdd = new List<OfficalWithRole>();
            officialsToAdd.AddRange(competition.Judges);
            // Only the first official with the role "Chairman" is sent. Other non-judge officials
            // are never added.
            OfficalWithRole chairman = competition.Officals.FirstOrDefault(o => o.Role == "Chairman");
            if (chairman != null)
                officialsToAdd.Add(chairman);

            // After deletion the stored MINs and official ids are reset to 0, which forces a new
            // lookup of each person and saves each official again.
            if (oldOfficialsRemoved)
            {  // in case of removed officals, our id does not exist anymore, so do not check yet.
                foreach (var judge in officialsToAdd)
                {
                    // Setting MIN to 0 forces the lookup loop to run for every official, and
                    // setting Id to 0 forces each one to be saved again.
                    judge.Offical.MIN = 0;
                    judge.Id = 0;
                }
            }

            // Find all officials (offical.MIN == 0) with help of wdsf database
            foreach (var judge in officialsToAdd.Where(j => j.Offical.MIN == 0))
            {
                FindOffical(judge.Offical);
            }
            // Save officials (offical.id == 0) at WDSF database
            foreach (var judge in officialsToAdd.Where(j => j.Id == 0))
            {
                // Only officials with a resolved MIN (greater than 0) are saved. The others are
                // logged as not found and keep Id 0.
                if (judge.Offical.MIN > 0)
                {
                    Wdsf.Api.Client.Models.OfficialDetail officialDetail = new Wdsf.Api.Client.Models.OfficialDetail()
                    {
                        CompetitionId = competitionDetail.Id,
                        AdjudicatorChar = judge.Offical.Sign,
                        Min = judge.Offical.MIN,
                        Nationality = judge.Offical.Club,
                        Person = judge.Offical.Name,
                        Task = judge.Role,
                    };
                    try
                    {
                        Uri officialUri = apiClient.SaveOfficial(officialDetail);
                        // The saved official is read back to obtain its assigned Id. UpdateMarks
                        // uses that Id as the OfficialId of every score from this judge.
                        Wdsf.Api.Client.Models.OfficialDetail savedOfficial = apiClient.Get<Wdsf.Api.Client.Models.OfficialDetail>(officialUri);
                        judge.Id = savedOfficial.Id;
                        judge.EventId = savedOfficial.CompetitionId;
                        Logger.Instance.Log(Logger.Level.Info, "Offial added: " + judge.Offical.Name);
                    }
                    catch (Exception ex)
                    {

                        Logger.Instance.Log(ex);
                    }

                }
                else
                {
                    Logger.Instance.Log(Logger.Level.Error, "Offical not found: " + judge.Offical.Name);
                }
            }



            // This returns true even when some officials could not be found or saved.
            return true;
        }

        /// <summary>
        /// Rebuilds the participant's rounds from scratch: one Round per competition round and one
        /// Dance per competition dance. Dances get a FinalScore rank per judge in the final, or a
        /// MarkScore per judge in other rounds. When the competitor has no results at all, the
        /// rounds stay empty.
        /// </summary>
        private void UpdateMarks(Wdsf.Api.Client.Models.ParticipantCoupleDetail couple, Competitor competitor, Competition competition)
        {
            couple.Rounds.Clear();
            if (competitor.Results == null)
                return;


            foreach (Round round in competition.Rounds)
            {
                Wdsf.Api.Client.Models.Round roundWDSF = new Wdsf.Api.Client.Models.Round();
                roundWDSF.Name = round.WDSF_Name;
                if (roundWDSF.Name == "3")
                    Console.WriteLine("Hello");
                // With _doNotSendFinal, the final round is left out entirely.
                if (roundWDSF.Name == "F" && _doNotSendFinal == true)
                    continue;

                // The round is added before its dances are filled, and it may be taken out again
                // further down when the competitor has no data for it.
                couple.Rounds.Add(roundWDSF);




                foreach (string TPSdance in competition.Dances)
                {
                    Wdsf.Api.Client.Models.Dance danceWDSF = new Wdsf.Api.Client.Models.Dance();
                    danceWDSF.Name = translateDanceName[TPSdance];
                    roundWDSF.Dances.Add(danceWDSF);

                    // A round without results for this competitor gets a MarkScore with IsSet true
                    // from every judge only in these cases: the "R" round, round "1" when Star is
                    // above 0, or round "2" when Star is 2. For example, Star 1 covers round "1"
                    // only.
                    if (!competitor.Results.ContainsKey(round.WDSF_Name))
                    {
                        if (round.WDSF_Name == "R")
                        {
                            foreach (var judge in competition.Judges)
                            {
                                Wdsf.Api.Client.Models.MarkScore ms = new Wdsf.Api.Client.Models.MarkScore()
                                {
                                    OfficialId = judge.Id,
                                    IsSet = true,
                                    IsSetSpecified = true
                                };
                                danceWDSF.Scores.Add(ms);

                            }
                        }
                        else if (round.WDSF_Name == "1" && competitor.Star > 0)

                        {
                            foreach (var judge in competition.Judges)
                            {
                                Wdsf.Api.Client.Models.MarkScore ms = new Wdsf.Api.Client.Models.MarkScore()
                                {
                                    OfficialId = judge.Id,
                                    IsSet = true,
                                    IsSetSpecified = true
                                };
                                danceWDSF.Scores.Add(ms);
                            }
                        }
                        else if (round.WDSF_Name == "2" && competitor.Star == 2)

                        {
                            foreach (var judge in competition.Judges)
                            {
                                Wdsf.Api.Client.Models.MarkScore ms = new Wdsf.Api.Client.Models.MarkScore()
                                {
                                    OfficialId = judge.Id,
                                    IsSet = true,
                                    IsSetSpecified = true
                                };
                                danceWDSF.Scores.Add(ms);
                            }
                        }
                        else
                        {
                            // In every other case the round is dropped. Later dances call Remove
                            // again, but removing an item that is already gone changes nothing.
                            couple.Rounds.Remove(roundWDSF);
                        }
                        continue;
                    }
                    foreach (var marking in competitor.Results[round.WDSF_Name].Where(r => r.Dance == TPSdance))
                    {
                        if (round.WDSF_Name == "F")
                        {
                            // The judge is found by sign, and its Id stored by AddOfficials
                            // becomes the OfficialId. If no judge has that sign, off is null, and
                            // the resulting exception is logged by SendResult's catch for this
                            // couple.
                            var off = competition.Judges.SingleOrDefault(j => j.Offical.Sign == marking.Judge.Sign);
                            // In the final, each marking's Value is sent as that judge's Rank for
                            // the dance.
                            Wdsf.Api.Client.Models.FinalScore ms = new Wdsf.Api.Client.Models.FinalScore()
                            {
                                OfficialId = off.Id,
                                Rank = marking.Value
                            };
                            danceWDSF.Scores.Add(ms);
                        }
                        else
                        {
                            var off = competition.Judges.SingleOrDefault(j => j.Offical.Sign == marking.Judge.Sign);
                            // In the other rounds, each marking becomes a MarkScore with IsSet
                            // false.
                            Wdsf.Api.Client.Models.MarkScore ms = new Wdsf.Api.Client.Models.MarkScore()
                            {
                                OfficialId = off.Id,
                                IsSet = false,
                                IsSetSpecified = true
                            };
                            danceWDSF.Scores.Add(ms);
                        }
                    }
                }
            }


        }

        /// <summary>
        /// Registers the couple at the given start number and returns the new participant's Uri. An
        /// ApiException is logged and turns into a null return. Any other exception propagates to
        /// SendResult's catch.
        /// </summary>
        private static Uri SaveParticipant(Wdsf.Api.Client.Models.CompetitionDetail competition, string coupleId, int startNumber)
        {
            Uri participant = null;
            Wdsf.Api.Client.Models.ParticipantCoupleDetail participantCoupleDetail = new Wdsf.Api.Client.Models.ParticipantCoupleDetail()
            {
                CompetitionId = competition.Id,
                CoupleId = coupleId,
                StartNumber = startNumber
            };
            try
            {
                participant = apiClient.SaveCoupleParticipant(participantCoupleDetail);
            }
            catch (Wdsf.Api.Client.Exceptions.ApiException api)
            {
                Logger.Instance.Log(api);
            }
            return participant;



        }

        /// <summary>
        /// Notifies the listeners with the property's name, and does nothing when no handler is
        /// attached.
        /// </summary>
        protected void RaiseEvent(string Property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(Property));
            }
        }
    }
}
