VAR location = 1
VAR rencontre_yara_1 = 0

-> alep_depart

=== alep_depart ===
[tc 0305 07:45]
[music 1]
Majd, sei sveglio?
[wait 2s]
L'autobus parte tra un'ora. Oggi lascio Aleppo.
[picture alep]
La mia ultima foto della città.
* [Hai paura?]
    Hai paura?
    Un po'. Ma non ho più scelta.
* [Stai attenta.]
    Stai attenta, Nour.
    Promesso. Ti scrivo appena posso.
- Il telefono è quasi scarico.
[status busy]
[wait 1.5s]
-> izmir

=== izmir ===
[tc 0305 14:20]
~ location = 2
[status online]
Eccomi a Smirne!
Majd = Finalmente! Com'è andato il viaggio?
[fake 2000]
Lungo. Ho dormito contro il finestrino :3:
[wait 3s]
Stasera un trafficante dovrebbe portarci a Lesbo.
* [:1:]
    :1:
* [:5:]
    :5:
- Ti scrivo dall'altra parte.
[music evolve]
-> lesbos

=== lesbos ===
[tc 0306 06:10]
~ location = 3
Majd, ce l'abbiamo fatta. Siamo a Lesbo.
La barca ha imbarcato acqua, ma stiamo tutti bene.
[wait 2s]
Mandami una tua foto. Ho bisogno di vedere un volto amico.
* [Invia un selfie]
    [picture majd - mer]
    Grazie. Mi dà coraggio.
* [Niente foto qui, scusa.]
    Niente foto qui, scusa.
    Pazienza. Un'altra volta.
- Stasera prendiamo il traghetto per Atene.
[music stop]
-> athenes_201

=== athenes_201 ===
[tc 0307 09:30]
~ location = 4
Atene! Il porto è pieno di famiglie come noi.
Ho conosciuto una ragazza di Aleppo, si chiama Yara.
~ rencontre_yara_1 = 1
Vuole andare in Germania, come me.
Vado a dormire un po'.
[status away]
[wait 2s]
-> serbie_087

=== serbie_087 ===
[tc 0309 18:00]
~ location = 5
[status online]
[music 2]
Majd = Nour? Dove sei? Sono passati due giorni.
Scusa, niente rete durante il viaggio.
Abbiamo attraversato la Macedonia a piedi. Sono a Belgrado.
Ascolta, ti ho registrato un messaggio.
[VOCAL fin]
-> END
