VAR location = 1
VAR rencontre_yara_1 = 0

-> alep_depart

=== alep_depart ===
[tc 0305 07:45]
[music 1]
Majd, are you awake?
[wait 2s]
The bus leaves in an hour. I'm leaving Aleppo today.
[picture alep]
My last picture of the city.
* [Are you scared?]
    Are you scared?
    A little. But I have no choice anymore.
* [Take care of yourself.]
    Take care of yourself, Nour.
    I promise. I'll write as soon as I can.
- My phone is almost out of battery.
[status busy]
[wait 1.5s]
-> izmir

=== izmir ===
[tc 0305 14:20]
~ location = 2
[status online]
Here I am in Izmir!
Majd = Finally! How was the road?
[fake 2000]
Long. I slept against the window :3:
[wait 3s]
Tonight a smuggler is supposed to take us to Lesbos.
* [:1:]
    :1:
* [:5:]
    :5:
- I'll write from the other side.
[music evolve]
-> lesbos

=== lesbos ===
[tc 0306 06:10]
~ location = 3
Majd, we made it. We're on Lesbos.
The boat took on water, but everyone is fine.
[wait 2s]
Send me a picture of you. I need to see a friendly face.
* [Send a selfie]
    [picture majd - mer]
    Thank you. It gives me courage.
* [No picture here, sorry.]
    No picture here, sorry.
    Never mind. Another time.
- We take the ferry to Athens tonight.
[music stop]
-> athenes_201

=== athenes_201 ===
[tc 0307 09:30]
~ location = 4
Athens! The port is full of families like us.
I met a girl from Aleppo, her name is Yara.
~ rencontre_yara_1 = 1
She wants to go to Germany, like me.
I'm going to sleep a little.
[status away]
[wait 2s]
-> serbie_087

=== serbie_087 ===
[tc 0309 18:00]
~ location = 5
[status online]
[music 2]
Majd = Nour? Where are you? It's been two days.
Sorry, there was no network on the way.
We crossed Macedonia on foot. I'm in Belgrade.
Listen, I recorded a message for you.
[VOCAL fin]
-> END
