VAR location = 1
VAR rencontre_yara_1 = 0

-> alep_depart

=== alep_depart ===
[tc 0305 07:45]
[music 1]
Majd, tu es réveillé ?
[wait 2s]
Le bus part dans une heure. Je quitte Alep aujourd'hui.
[picture alep]
Ma dernière photo de la ville.
* [Tu as peur ?]
    Tu as peur ?
    Un peu. Mais je n'ai plus le choix.
* [Fais attention à toi.]
    Fais attention à toi, Nour.
    Promis. Je t'écris dès que je peux.
- Mon téléphone n'a presque plus de batterie.
[status busy]
[wait 1.5s]
-> izmir

=== izmir ===
[tc 0305 14:20]
~ location = 2
[status online]
Me voilà à Izmir !
Majd = Enfin ! Comment s'est passée la route ?
[fake 2000]
Longue. J'ai dormi contre la vitre :3:
[wait 3s]
Ce soir, un passeur doit nous emmener jusqu'à Lesbos.
* [:1:]
    :1:
* [:5:]
    :5:
- Je t'écris de l'autre côté.
[music evolve]
-> lesbos

=== lesbos ===
[tc 0306 06:10]
~ location = 3
Majd, on a réussi. On est à Lesbos.
Le bateau a pris l'eau, mais tout le monde va bien.
[wait 2s]
Envoie-moi une photo de toi. J'ai besoin de voir un visage ami.
* [Envoyer un selfie]
    [picture majd - mer]
    Merci. Ça me donne du courage.
* [Pas de photo ici, désolé.]
    Pas de photo ici, désolé.
    Tant pis. Une autre fois.
- On prend le ferry pour Athènes ce soir.
[music stop]
-> athenes_201

=== athenes_201 ===
[tc 0307 09:30]
~ location = 4
Athènes ! Le port est plein de familles comme nous.
J'ai rencontré une fille d'Alep, elle s'appelle Yara.
~ rencontre_yara_1 = 1
Elle veut aller en Allemagne, comme moi.
Je vais dormir un peu.
[status away]
[wait 2s]
-> serbie_087

=== serbie_087 ===
[tc 0309 18:00]
~ location = 5
[status online]
[music 2]
Majd = Nour ? Tu es où ? Ça fait deux jours.
Pardon, pas de réseau en route.
On a traversé la Macédoine à pied. Je suis à Belgrade.
Écoute, je t'ai enregistré un message.
[VOCAL fin]
-> END
