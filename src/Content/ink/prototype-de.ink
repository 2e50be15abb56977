VAR location = 1
VAR rencontre_yara_1 = 0

-> alep_depart

=== alep_depart ===
[tc 0305 07:45]
[music 1]
Majd, bist du wach?
[wait 2s]
Der Bus fährt in einer Stunde. Ich verlasse heute Aleppo.
[picture alep]
Mein letztes Foto von der Stadt.
* [Hast du Angst?]
    Hast du Angst?
    Ein bisschen. Aber ich habe keine Wahl mehr.
* [Pass auf dich auf.]
    Pass auf dich auf, Nour.
    Versprochen. Ich schreibe dir, sobald ich kann.
- Mein Akku ist fast leer.
[status busy]
[wait 1.5s]
-> izmir

=== izmir ===
[tc 0305 14:20]
~ location = 2
[status online]
Ich bin in Izmir!
Majd = Endlich! Wie war die Fahrt?
[fake 2000]
Lang. Ich habe am Fenster geschlafen :3:
[wait 3s]
Heute Abend soll uns ein Schleuser nach Lesbos bringen.
* [:1:]
    :1:
* [:5:]
    :5:
- Ich schreibe dir von der anderen Seite.
[music evolve]
-> lesbos

=== lesbos ===
[tc 0306 06:10]
~ location = 3
Majd, wir haben es geschafft. Wir sind auf Lesbos.
Das Boot hat Wasser genommen, aber allen geht es gut.
[wait 2s]
Schick mir ein Foto von dir. Ich brauche ein vertrautes Gesicht.
* [Selfie senden]
    [picture majd - mer]
    Danke. Das macht mir Mut.
* [Kein Foto hier, tut mir leid.]
    Kein Foto hier, tut mir leid.
    Schade. Ein andermal.
- Heute Abend nehmen wir die Fähre nach Athen.
[music stop]
-> athenes_201

=== athenes_201 ===
[tc 0307 09:30]
~ location = 4
Athen! Der Hafen ist voller Familien wie wir.
Ich habe ein Mädchen aus Aleppo kennengelernt, sie heißt Yara.
~ rencontre_yara_1 = 1
Sie will nach Deutschland, wie ich.
Ich schlafe jetzt ein bisschen.
[status away]
[wait 2s]
-> serbie_087

=== serbie_087 ===
[tc 0309 18:00]
~ location = 5
[status online]
[music 2]
Majd = Nour? Wo bist du? Seit zwei Tagen nichts.
Entschuldige, unterwegs gab es kein Netz.
Wir sind zu Fuß durch Mazedonien gelaufen. Ich bin in Belgrad.
Hör zu, ich habe dir eine Nachricht aufgenommen.
[VOCAL fin]
-> END
