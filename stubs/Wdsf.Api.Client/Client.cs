/*
 * Stand-in for the WDSF API client library and its results service, which can't be had here. It
 * holds only what the transmitter calls, and it is the service too: competitions, persons,
 * couples, officials and couple participants live in one XML file, read when a Client is made and
 * written after every change. The file is named by the environment variable WDSF_API_STORE, else
 * it is wdsf-api.xml in the program's folder. The endpoint, user and password are taken as given;
 * sign-in is not rebuilt. Every call hands out copies, as a remote service would, so nothing
 * changes in the store until a Save or Update call.
 */
namespace Wdsf.Api.Client
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Serialization;

    using Wdsf.Api.Client.Exceptions;
    using Wdsf.Api.Client.Models;

    public enum WdsfEndpoint
    {
        Production
    }

    /// <summary>
    /// The records of the service as kept in the store file. New records take the ids after
    /// LastId, and new couples "rls-" with that number.
    /// </summary>
    public class Store
    {
        public Store()
        {
            Competitions = new List<CompetitionDetail>();
            Persons = new List<Person>();
            Couples = new List<CoupleDetail>();
            Officials = new List<OfficialDetail>();
            Participants = new List<ParticipantCoupleDetail>();
        }

        public int LastId { get; set; }

        public List<CompetitionDetail> Competitions { get; set; }

        public List<Person> Persons { get; set; }

        public List<CoupleDetail> Couples { get; set; }

        public List<OfficialDetail> Officials { get; set; }

        public List<ParticipantCoupleDetail> Participants { get; set; }
    }

    public class Client
    {
        private readonly string _file;

        private readonly Store _store;

        public Client(string user, string password, WdsfEndpoint endpoint)
        {
            _file = Environment.GetEnvironmentVariable("WDSF_API_STORE");
            if (string.IsNullOrEmpty(_file))
            {
                _file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "wdsf-api.xml");
            }

            _store = new Store();
            if (File.Exists(_file))
            {
                using (var reader = new StreamReader(_file))
                {
                    _store = (Store)new XmlSerializer(typeof(Store)).Deserialize(reader);
                }
            }
        }

        /// <summary>
        /// Why the last call failed.
        /// </summary>
        public string LastApiMessage { get; private set; }

        public CompetitionDetail GetCompetition(int id)
        {
            return Copy(Find(_store.Competitions, c => c.Id == id, "competition " + id));
        }

        public bool UpdateCompetition(CompetitionDetail competition)
        {
            var index = _store.Competitions.FindIndex(c => c.Id == competition.Id);
            if (index < 0)
            {
                LastApiMessage = string.Format("Competition {0} not found", competition.Id);
                return false;
            }

            _store.Competitions[index] = Copy(competition);
            Save();
            return true;
        }

        /// <summary>
        /// The persons that match every filter: "Min" the exact MIN, any other filter ("name",
        /// "surname") a part of the person's name, case ignored.
        /// </summary>
        public IList<Person> GetPersons(IDictionary<string, string> filters)
        {
            return _store.Persons
                .Where(p => filters.All(f => f.Key == "Min"
                                                 ? p.Min.ToString() == f.Value
                                                 : p.Name.IndexOf(f.Value, StringComparison.OrdinalIgnoreCase) >= 0))
                .Select(Copy)
                .ToList();
        }

        /// <summary>
        /// Stores a new couple, which becomes the active couple of both its persons.
        /// </summary>
        public Uri SaveCouple(CoupleDetail couple)
        {
            var man = Find(_store.Persons, p => p.Min == couple.ManMin, "person with MIN " + couple.ManMin);
            var woman = Find(_store.Persons, p => p.Min == couple.WomanMin, "person with MIN " + couple.WomanMin);
            var stored = Copy(couple);
            stored.Id = "rls-" + (++_store.LastId);
            _store.Couples.Add(stored);
            man.ActiveCoupleId = stored.Id;
            woman.ActiveCoupleId = stored.Id;
            Save();
            return RecordUri<CoupleDetail>(stored.Id);
        }

        public IList<Official> GetOfficials(int competitionId)
        {
            return _store.Officials.Where(o => o.CompetitionId == competitionId).Select(o => new Official { Id = o.Id }).ToList();
        }

        public OfficialDetail GetOfficial(int id)
        {
            return Copy(Find(_store.Officials, o => o.Id == id, "official " + id));
        }

        public Uri SaveOfficial(OfficialDetail official)
        {
            Find(_store.Competitions, c => c.Id == official.CompetitionId, "competition " + official.CompetitionId);
            Find(_store.Persons, p => p.Min == official.Min, "person with MIN " + official.Min);
            var stored = Copy(official);
            stored.Id = ++_store.LastId;
            _store.Officials.Add(stored);
            Save();
            return RecordUri<OfficialDetail>(stored.Id.ToString());
        }

        public bool DeleteOfficial(int id)
        {
            return Delete(_store.Officials, o => o.Id == id, "Official " + id);
        }

        public IList<ParticipantCouple> GetCoupleParticipants(int competitionId)
        {
            return _store.Participants.Where(p => p.CompetitionId == competitionId).Select(p => new ParticipantCouple { Id = p.Id }).ToList();
        }

        public Uri SaveCoupleParticipant(ParticipantCoupleDetail participant)
        {
            Find(_store.Competitions, c => c.Id == participant.CompetitionId, "competition " + participant.CompetitionId);
            var couple = Find(_store.Couples, c => c.Id == participant.CoupleId, "couple " + participant.CoupleId);
            var stored = Copy(participant);
            stored.Id = ++_store.LastId;
            stored.Name = couple.Name;
            _store.Participants.Add(stored);
            Save();
            return RecordUri<ParticipantCoupleDetail>(stored.Id.ToString());
        }

        /// <summary>
        /// Stores the participant's status, rank and rounds.
        /// </summary>
        public bool UpdateCoupleParticipant(ParticipantCoupleDetail participant)
        {
            var stored = _store.Participants.SingleOrDefault(p => p.Id == participant.Id);
            if (stored == null)
            {
                LastApiMessage = string.Format("Participant {0} not found", participant.Id);
                return false;
            }

            var copy = Copy(participant);
            stored.Status = copy.Status;
            stored.Rank = copy.Rank;
            stored.Rounds = copy.Rounds;
            Save();
            return true;
        }

        public bool DeleteCoupleParticipant(int id)
        {
            return Delete(_store.Participants, p => p.Id == id, "Participant " + id);
        }

        /// <summary>
        /// Reads back the record that a Save call's Uri names.
        /// </summary>
        public T Get<T>(Uri uri)
        {
            var parts = uri.AbsoluteUri.Split(':');
            object record = null;
            if (parts[2] == typeof(T).Name)
            {
                if (typeof(T) == typeof(CoupleDetail))
                {
                    record = _store.Couples.SingleOrDefault(c => c.Id == parts[3]);
                }
                else if (typeof(T) == typeof(OfficialDetail))
                {
                    record = _store.Officials.SingleOrDefault(o => o.Id.ToString() == parts[3]);
                }
                else if (typeof(T) == typeof(ParticipantCoupleDetail))
                {
                    record = _store.Participants.SingleOrDefault(p => p.Id.ToString() == parts[3]);
                }
            }

            if (record == null)
            {
                throw new ApiException("Not found: " + uri);
            }

            return Copy((T)record);
        }

        private static Uri RecordUri<T>(string id)
        {
            return new Uri(string.Format("urn:wdsf:{0}:{1}", typeof(T).Name, id));
        }

        private T Find<T>(List<T> records, Func<T, bool> match, string what)
        {
            var record = records.FirstOrDefault(match);
            if (record == null)
            {
                LastApiMessage = string.Format("Unknown {0}", what);
                throw new ApiException(LastApiMessage);
            }

            return record;
        }

        private bool Delete<T>(List<T> records, Predicate<T> match, string what)
        {
            if (records.RemoveAll(match) == 0)
            {
                LastApiMessage = what + " not found";
                return false;
            }

            Save();
            return true;
        }

        private static T Copy<T>(T record)
        {
            var serializer = new XmlSerializer(typeof(T));
            var text = new StringWriter();
            serializer.Serialize(text, record);
            return (T)serializer.Deserialize(new StringReader(text.ToString()));
        }

        private void Save()
        {
            using (var writer = new StreamWriter(_file))
            {
                new XmlSerializer(typeof(Store)).Serialize(writer, _store);
            }
        }
    }
}
